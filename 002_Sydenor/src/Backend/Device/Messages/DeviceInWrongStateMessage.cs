using System;

namespace Sydenor.Backend.Device.Messages
{
    /// <summary>
    /// Carries the device info and the kind of wrong state. The kind defaults to Unspecified.
    /// </summary>
    public class DeviceInWrongStateMessage
    {
        public DeviceInWrongStateMessage(DeviceInfo deviceInfo, WrongStateType type = WrongStateType.Unspecified)
        {
            DeviceInfo = deviceInfo ?? throw new ArgumentNullException(nameof(deviceInfo));
            WrongStateType = type;
        }

        public DeviceInfo DeviceInfo { get; }

        public WrongStateType WrongStateType { get; }
    }
}
