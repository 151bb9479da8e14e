/*
 * Copies an integer power target into HubCommand.PowerTarget as uint; hashing uses only Power.
 */
using Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer;

namespace Sydenor.Backend.Device.Ble.Zwift {
    public class PowerParams : BaseZwiftProtocolParams {
        public int Power { get; }

        public PowerParams(int power) {
            Power = power;
            ZwiftHubCommand = new HubCommand {
                PowerTarget = (uint) Power
            };
        }

        public override int GetHashCode() {
            return Power.GetHashCode();
        }
    }
}
