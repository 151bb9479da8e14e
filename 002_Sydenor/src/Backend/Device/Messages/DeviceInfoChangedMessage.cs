using System;

namespace Sydenor.Backend.Device.Messages
{
    /// <summary>
    /// Carries the updated DeviceInfo. It is never null.
    /// </summary>
    public class DeviceInfoChangedMessage
    {
        public DeviceInfoChangedMessage(DeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo), "Device info can not be null for DeviceInfoChangedMessage constructor");
        }

        public DeviceInfo DeviceInfo { get; }
    }
}
