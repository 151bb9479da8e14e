using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer;

namespace Sydenor.Backend.Device.Ble.Zwift
{
    /// <summary>
    /// Zwift devices by the type byte of their advertised manufacturer data; a device without Zwift
    /// manufacturer data is a trainer speaking the Zwift protocol.
    /// </summary>
    public enum ZwiftDeviceType
    {
        Trainer = 0,
        PlayRemoteControlRight = ZwiftConstants.PlayRightAdvertisingId,
        PlayRemoteControlLeft = ZwiftConstants.PlayLeftAdvertisingId,
        RidePadRightRemoteControl = ZwiftConstants.RidePadRightAdvertisingId,
        RidePadRemoteControl = ZwiftConstants.RidePadLeftAdvertisingId,
        ClickV1RemoteControl = ZwiftConstants.ClickV1AdvertisingId,
        ClickV2RightRemoteControl = ZwiftConstants.ClickV2RightAdvertisingId,
        ClickV2RemoteControl = ZwiftConstants.ClickV2LeftAdvertisingId,
        BikeControl = 0x100,
    }

    public static class ZwiftUtils
    {
        /// <summary>
        /// Manufacturer data starts with the company id (little-endian), then the type byte. An
        /// unknown type byte gives an undefined value, which the Zwift service refuses.
        /// </summary>
        public static ZwiftDeviceType GetDeviceType(byte[] manufactureData)
        {
            if (manufactureData is not { Length: >= 3 } ||
                (manufactureData[0] | manufactureData[1] << 8) != ZwiftConstants.AdvertisingManufacturerId)
            {
                return ZwiftDeviceType.Trainer;
            }

            return (ZwiftDeviceType)manufactureData[2];
        }

        public static bool IsRemoteControlDevice(ZwiftDeviceType type) =>
            type != ZwiftDeviceType.Trainer && Enum.IsDefined(typeof(ZwiftDeviceType), type);

        /// <summary>
        /// Click V1 speaks in clear; the later remotes need the key exchange.
        /// </summary>
        public static bool RequiresEncryption(ZwiftDeviceType type) =>
            type is ZwiftDeviceType.PlayRemoteControlLeft or ZwiftDeviceType.PlayRemoteControlRight
                or ZwiftDeviceType.RidePadRemoteControl or ZwiftDeviceType.RidePadRightRemoteControl
                or ZwiftDeviceType.ClickV2RemoteControl or ZwiftDeviceType.ClickV2RightRemoteControl;

        public static bool IsBikeControlDevice(string name, IEnumerable<Guid> services) =>
            services?.Contains(BleApi.Services.BikeControl) == true;

        public static bool HasFlag(uint buttonMap, RideButtonMask mask) => (buttonMap & (uint)mask) != 0;

        public static bool TryGetAnalogControlValue(IEnumerable<RideAnalogKeyPress> analogButtons, RideAnalogLocation location, out int value)
        {
            var press = analogButtons?.FirstOrDefault(p => p.Location == location);
            value = press?.AnalogValue ?? 0;
            return press != null;
        }
    }
}
