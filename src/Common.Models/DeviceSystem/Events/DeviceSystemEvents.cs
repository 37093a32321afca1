using Brimerel.Xcalibur.Common.Models.DeviceSystem.Models;

namespace Brimerel.Xcalibur.Common.Models.DeviceSystem.Events
{
    public class DeviceSystemEventArgsBase
    {
    }

    /// <summary>
    /// An injection started or ended.
    /// </summary>
    public class AcquisitionStateChangedEventArgs : DeviceSystemEventArgsBase
    {
        public bool IsAcquiring { get; set; }
    }

    public class DeviceStatusChangedEventArgs : DeviceSystemEventArgsBase
    {
        public DeviceDetailStatus Status { get; set; }
    }

    /// <summary>
    /// The run state of the acquisition service changed.
    /// </summary>
    public class AcquisitionServiceStateChangedEventArgs : DeviceSystemEventArgsBase
    {
        public string State { get; set; }
    }
}
