/*
 * Carries the source service, the Zwift device type, and the raw challenge bytes of an
 * authentication challenge.
 */
using Sydenor.Backend.Device.Ble.HwInterface;

namespace Sydenor.Backend.Device.Ble.Zwift {
    public class ZwiftAuthChallengeReceivedMessage {
        public BleServiceInfo ServiceInfo { get; }
        public ZwiftDeviceType DeviceType { get; }
        public byte[] Payload { get; }

        public ZwiftAuthChallengeReceivedMessage(BleServiceInfo serviceInfo, ZwiftDeviceType deviceType, byte[] payload) {
            ServiceInfo = serviceInfo;
            DeviceType = deviceType;
            Payload = payload;
        }
    }
}
