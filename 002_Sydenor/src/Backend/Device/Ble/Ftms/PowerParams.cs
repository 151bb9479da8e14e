using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.Ble.Ftms
{
    /// <summary>
    /// Target power as the Fitness Machine Control Point takes it: op code 0x05, then the watts as
    /// a signed 16-bit number, held in 0..32767.
    /// </summary>
    public class PowerParams : BaseParams
    {
        public const byte OpCode = 0x05;

        public PowerParams(int power)
        {
            Power = (short)VTMath.Clamp(power, 0, short.MaxValue);
        }

        public short Power { get; }

        protected override byte[] GenerateBytes()
        {
            var writer = new MemoryStreamWriter();
            writer.Write(OpCode);
            writer.Write(Power);
            return writer.GetBytes();
        }
    }
}
