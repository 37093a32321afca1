/*
 * Defines three device operating modes; Off is the zero value, so it is the default.
 */
namespace Brimerel.Xcalibur.Common.Models.DeviceSystem.Constants
{
    public enum DeviceOperatingModeEnum
    {
        Off,
        Standby,
        On
    }
}
