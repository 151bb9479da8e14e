/*
 * Takes rider and bike weights from the device environment and sends them in kilograms times 100
 * in HubCommand.Physical.
 */
using Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer;
using Google.Protobuf;

namespace Sydenor.Backend.Device.Ble.Zwift {
    public class SystemWeightParams : BaseZwiftProtocolParams {
        public double RiderWeightInKg { get; }
        public double BikeWeightInKg { get; }

        public SystemWeightParams(IDeviceEnvironment environment)
            : this(userWeightInKg: environment.UserWeight, bikeWeightInKg: environment.BikeWeight) {}

        private SystemWeightParams(double userWeightInKg, double bikeWeightInKg) {
            RiderWeightInKg = userWeightInKg;
            BikeWeightInKg = bikeWeightInKg;
            ZwiftHubCommand = new HubCommand {
                Physical = new () {
                    RiderWeightx100 = (uint) (RiderWeightInKg * 100),
                    BikeWeightx100 = (uint) (BikeWeightInKg * 100)
                }
            };
        }

        public override int GetHashCode() {
            unchecked {
                // Multiplication binds tighter than XOR, so this is (rider hash * 397) ^ bike
                // hash.
                return RiderWeightInKg.GetHashCode() * 397 ^ BikeWeightInKg.GetHashCode();
            }
        }
    }
}
