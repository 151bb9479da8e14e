/*
 * Decodes an offset calibration response. It requires message id Offset0X01 and reads the offset
 * from bytes 6–7 with the byte order swapped.
 */
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    public class CtfCalibrationResponseMainDataPageValue : CtfCalibrationMainDataPageValue
    {
        public ushort Offset { get; }

        public CtfCalibrationResponseMainDataPageValue(byte[] data) : base(data)
        {
            CheckCalibrationMessageId(Ctf.CtfCalibrationMessageId.Offset0X01);

            Offset = BitConvertHelper.SwapBytes(BitConvertHelper.ToUInt16(data, 6));
        }
    }
}
