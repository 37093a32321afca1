using System;
using System.Collections.Concurrent;
using System.Linq;
using Brimerel.Xcalibur.Common.Models;
using Brimerel.Xcalibur.Common.Models.DeviceSystem.Constants;
using Brimerel.Xcalibur.Common.Models.DeviceSystem.Events;
using Brimerel.Xcalibur.Common.Models.DeviceSystem.Models;
using Brimerel.Xcalibur.Service.Utilities;

namespace Brimerel.Xcalibur.Service.Module.Instrument
{
    /// <summary>
    /// The devices of the instrument, named by the simulation options; each is in Standby until
    /// its operating mode is set.
    /// </summary>
    public class DeviceManager
    {
        private readonly GlobalData _data;
        private readonly ISubjectWrapper<DeviceSystemEventArgsBase> _events;
        private readonly ConcurrentDictionary<string, DeviceOperatingModeEnum> _modes =
            new ConcurrentDictionary<string, DeviceOperatingModeEnum>();

        public DeviceManager(GlobalData data, ISubjectWrapper<DeviceSystemEventArgsBase> events)
        {
            _data = data;
            _events = events;
        }

        /// <summary>
        /// The status of the named device, or of every device when the name is empty.
        /// </summary>
        public DeviceDetailStatus[] GetAllDevicesStatus(string deviceName)
        {
            var names = _data.Instrument?.Devices ?? new string[0];
            if (!string.IsNullOrEmpty(deviceName))
            {
                names = names.Contains(deviceName)
                    ? new[] { deviceName }
                    : throw new ArgumentException($"Unknown device {deviceName}");
            }

            return names.Select(name => new DeviceDetailStatus
            {
                Name = name,
                OperatingMode = _modes.TryGetValue(name, out var mode) ? mode : DeviceOperatingModeEnum.Standby
            }).ToArray();
        }

        /// <summary>
        /// Sets the mode of the named device, or of every device when the name is empty.
        /// </summary>
        public void SetOperatingMode(string deviceName, DeviceOperatingModeEnum mode)
        {
            foreach (var status in GetAllDevicesStatus(deviceName))
            {
                _modes[status.Name] = status.OperatingMode = mode;
                _events.Publish(new DeviceStatusChangedEventArgs { Status = status });
            }
        }
    }
}
