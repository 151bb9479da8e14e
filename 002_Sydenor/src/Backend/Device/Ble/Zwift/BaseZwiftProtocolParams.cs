/*
 * Base for parameters whose payload is a protobuf HubCommand, which subclasses set and ToByteArray
 * serializes.
 */
using Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer;
using Google.Protobuf;

namespace Sydenor.Backend.Device.Ble.Zwift {
    public abstract class BaseZwiftProtocolParams : BaseParams {
        protected HubCommand ZwiftHubCommand { get; set; }

        protected override byte[] GenerateBytes() {
            return ZwiftHubCommand.ToByteArray();
        }
    }
}
