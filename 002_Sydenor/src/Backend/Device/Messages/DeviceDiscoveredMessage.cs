using System;

namespace Sydenor.Backend.Device.Messages
{
    /// <summary>
    /// Carries the DeviceInfo of a discovered device. It is never null.
    /// </summary>
    public class DeviceDiscoveredMessage
    {
        public DeviceDiscoveredMessage(DeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo), "Device info can not be null for DeviceDiscoveredMessage constructor");
        }

        public DeviceInfo DeviceInfo { get; }
    }
}
