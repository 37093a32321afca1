/*
 * Reports whether simulation is on, together with the status of the devices.
 */
namespace Brimerel.Xcalibur.Common.Models.DeviceSystem.Models
{
    public class SystemInfo
    {
        public bool IsSimulationEnabled { get; set; }

        public DeviceDetailStatus[] Devices { get; set; }
    }
}
