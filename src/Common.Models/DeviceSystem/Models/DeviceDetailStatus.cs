/*
 * Pairs a device name with its operating mode, which defaults to Off.
 */
using Brimerel.Xcalibur.Common.Models.DeviceSystem.Constants;

namespace Brimerel.Xcalibur.Common.Models.DeviceSystem.Models
{
    public class DeviceDetailStatus
    {
        public string Name { get; set; }

        public DeviceOperatingModeEnum OperatingMode { get; set; }
    }
}
