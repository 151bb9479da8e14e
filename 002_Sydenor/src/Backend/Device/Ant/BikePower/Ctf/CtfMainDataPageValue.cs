/*
 * Decodes a CTF main data page once its page id is confirmed. Byte 1 is read as the update event
 * count. Bytes 2, 4 and 6 each hold a 16-bit value read with the byte order swapped: crank ticks,
 * crank tick period and torque ticks stamp. All four are combined into a CrankTorqueFrequency.
 */
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    public class CtfMainDataPageValue : BaseBikePowerPageValue
    {
        public CrankTorqueFrequency CrankTorqueFrequency { get; }

        public CtfMainDataPageValue(byte[] data) : base(data)
        {
            CheckPage(BikePowerPage.CtfMainData0x20);
            
            byte updateEventCount = BitConvertHelper.ToUInt8(data, 1);
            var crankTicks = BitConvertHelper.SwapBytes(BitConvertHelper.ToUInt16(data, 2));
            var crankTickPeriod = BitConvertHelper.SwapBytes(BitConvertHelper.ToUInt16(data, 4));
            var torqueTicksStamp = BitConvertHelper.SwapBytes(BitConvertHelper.ToUInt16(data, 6));

            CrankTorqueFrequency =
                new CrankTorqueFrequency(updateEventCount, crankTicks, crankTickPeriod, torqueTicksStamp);
        }
    }
}
