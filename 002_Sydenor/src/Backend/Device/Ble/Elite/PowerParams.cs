/*
 * Holds a target power clamped to 0..4000 and serializes it for the Elite power packet through
 * GenerateBytes. Its hash depends only on Power.
 */
using System.Text;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.Ble.Elite
{
    public class PowerParams : BaseParams
    {
        public ushort Power { get; }

        public const ushort MinPower = 0;
        public const ushort MaxPower = 4000;
        
        public PowerParams(int power)
        {
            // Clamping happens on the int before the ushort cast, so -5 becomes 0 and 5000 becomes
            // 4000 without wrapping around.
            Power = (ushort)VTMath.Clamp(power, MinPower, MaxPower);
        }
        
        public override int GetHashCode()
        {
            return Power.GetHashCode();
        }

        #region Implementation for BaseParams

        protected override byte[] GenerateBytes()
        {
            var writer = new MemoryStreamWriter();
            writer.Write(Power);
            return writer.GetBytes();
        }
        #endregion
    }
}
