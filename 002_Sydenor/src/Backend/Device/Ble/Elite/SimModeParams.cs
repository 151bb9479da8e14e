// Slope and wind coefficient for the Elite brake; the byte layout is not in the program (stand-in bytes).
using Sydenor.Backend.Device.Commands;

namespace Sydenor.Backend.Device.Ble.Elite
{
    public class SimModeParams : BaseParams
    {
        public double Slope { get; }

        public double WindResistanceCoefficient { get; }

        public SimModeParams(SimModeParameters parameters, IDeviceEnvironment environment)
        {
            Slope = parameters.Slope;
            WindResistanceCoefficient = parameters.WindResistanceCoefficient;
        }

        protected override byte[] GenerateBytes() => throw EliteFactory.NotInProgram();
    }
}
