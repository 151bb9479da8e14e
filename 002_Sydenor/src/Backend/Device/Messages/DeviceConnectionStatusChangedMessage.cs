using System;

namespace Sydenor.Backend.Device.Messages
{
    /// <summary>
    /// Carries the device whose connection status changed. The device is never null.
    /// </summary>
    public class DeviceConnectionStatusChangedMessage
    {
        public DeviceConnectionStatusChangedMessage(BaseDevice device)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device), "Device can not be null for DeviceConnectionStatusChangedMessage constructor");
        }

        public BaseDevice Device { get; }
    }
}
