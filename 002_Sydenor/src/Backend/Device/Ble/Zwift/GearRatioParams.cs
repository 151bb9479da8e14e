/*
 * Sends a gear ratio as HubCommand.Physical.GearRatioX10000 after rounding it to two decimals.
 */
using System;
using Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer;

namespace Sydenor.Backend.Device.Ble.Zwift {
    public class GearRatioParams : BaseZwiftProtocolParams {
        public double GearRatio { get; }

        public GearRatioParams(double gearRatio) {
            // Rounding happens before scaling. For example, 0.754 becomes 0.75, which is sent as
            // 7500.
            GearRatio = Math.Round(gearRatio, 2);
            ZwiftHubCommand = new HubCommand {
                Physical = new() {
                    GearRatioX10000 = (uint) (GearRatio * 10000 )
                }
            };
        }

        public override bool Equals(BaseParams other) {
            if (other is GearRatioParams otherParam) {
                // Ratios closer than 0.001 compare equal, which after rounding means equal to two
                // decimals.
                return Math.Abs(GearRatio - otherParam.GearRatio) < 0.001;
            }

            return base.Equals(other);
        }

        public override int GetHashCode() {
            return GearRatio.GetHashCode();
        }
    }
}
