/*
 * Carries one flag that tells whether the system is busy acquiring.
 */
namespace Brimerel.Xcalibur.Common.Models.DeviceSystem.Models
{
    public class SystemStatus
    {
        public bool IsBusyAcquiring { get; set; }
    }
}
