/*
 * Packs simulation resistance values into a HubCommand Simulation message as scaled integers. One
 * constructor takes slope and wind resistance from SimModeParameters, and rolling resistance and
 * wind speed from the device environment. The other takes all four values directly. Hashing
 * combines all four values.
 */
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Device.Ble.Zwift.ProtoBuffer;

namespace Sydenor.Backend.Device.Ble.Zwift {
    public class SimParams :  BaseZwiftProtocolParams {
        public double WindSpeedMps { get; }
        public double Slope { get; }
        public double RollingResistanceCoefficient { get; }
        public double WindResistanceCoefficient { get; }

        public SimParams(SimModeParameters parameters, IDeviceEnvironment deviceEnvironment)
            : this(slope: parameters.Slope, windResistanceCoefficient: parameters.WindResistanceCoefficient,
                rollingResistanceCoefficient: deviceEnvironment.RollingResistanceCoefficient,
                windSpeedMps: deviceEnvironment.WindSpeed) {}

        public SimParams(double slope, double windResistanceCoefficient, double rollingResistanceCoefficient, double windSpeedMps) {
            WindSpeedMps = windSpeedMps;
            Slope = slope;
            RollingResistanceCoefficient = rollingResistanceCoefficient;
            WindResistanceCoefficient = windResistanceCoefficient;
            // Each value is scaled and then truncated by the cast. Wind 2.5 m/s gives 250, slope
            // 0.05 gives 500, Crr 0.004 gives 400, and CWa 0.51 gives 5100.
            ZwiftHubCommand = new HubCommand {
                Simulation = new () {
                    Wind = (int)(WindSpeedMps * 100),
                    InclineX100 = (int)(Slope * 10000),
                    Crr = (uint)(RollingResistanceCoefficient * 100000),
                    CWa = (uint) (WindResistanceCoefficient * 10000),
                }
            };
        }

        public override int GetHashCode() {
            // Multiply-by-397-and-XOR combining inside unchecked, so overflow wraps instead of
            // throwing.
            unchecked {
                var hashCode = WindSpeedMps.GetHashCode();
                hashCode = (hashCode * 397) ^ Slope.GetHashCode();
                hashCode = (hashCode * 397) ^ RollingResistanceCoefficient.GetHashCode();
                hashCode = (hashCode * 397) ^ WindResistanceCoefficient.GetHashCode();

                return hashCode;
            }
        }
    }
}
