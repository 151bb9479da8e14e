using System;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Indoor bike simulation as the Fitness Machine Control Point takes it: op code 0x11, wind
    /// speed (signed, 0.001 m/s), grade (signed, 0.01 %), rolling resistance (0.0001) and wind
    /// resistance coefficient (0.01 kg/m). Slope comes as a fraction (0.05 is 5 %).
    /// </summary>
    public class SlopeParams : BaseParams
    {
        public const byte OpCode = 0x11;

        public SlopeParams(SimModeParameters parameters, IDeviceEnvironment environment)
        {
            Slope = parameters.Slope;
            WindResistanceCoefficient = parameters.WindResistanceCoefficient;
            WindSpeed = environment.WindSpeed;
            RollingResistanceCoefficient = environment.RollingResistanceCoefficient;
        }

        public double WindSpeed { get; }
        public double Slope { get; }
        public double RollingResistanceCoefficient { get; }
        public double WindResistanceCoefficient { get; }

        protected override byte[] GenerateBytes()
        {
            var writer = new MemoryStreamWriter();
            writer.Write(OpCode);
            writer.Write((short)VTMath.Clamp(Math.Round(WindSpeed * 1000), short.MinValue, short.MaxValue));
            writer.Write((short)VTMath.Clamp(Math.Round(Slope * 10000), short.MinValue, short.MaxValue));
            writer.Write((byte)VTMath.Clamp(Math.Round(RollingResistanceCoefficient * 10000), 0, byte.MaxValue));
            writer.Write((byte)VTMath.Clamp(Math.Round(WindResistanceCoefficient * 100), 0, byte.MaxValue));
            return writer.GetBytes();
        }
    }
}
