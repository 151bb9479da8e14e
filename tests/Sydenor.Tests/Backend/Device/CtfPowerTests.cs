/*
 * Feeds hand-built ANT+ crank torque frequency pages to CtfDevice and checks the sample it raises.
 * Main data pages give no sample until calibration responses have settled the zero offset. After
 * that, the next main data page is compared with the previous one to give cadence, torque and
 * power.
 */
using System;
using Sydenor.Backend.Device.Ant.BikePower.Ctf;
using Xunit;

namespace Sydenor.Tests.Backend.Device
{
    public class CtfPowerTests
    {
        /// <summary>
        /// The offset goes in the last two bytes, high byte first.
        /// </summary>
        private static byte[] CalibrationResponse(ushort offset) =>
            new byte[] { 0x01, 0x10, 0x01, 0, 0, 0, (byte)(offset >> 8), (byte)offset };

        /// <summary>
        /// Slope, time stamp and torque ticks are each written high byte first.
        /// </summary>
        private static byte[] MainData(byte events, ushort slope, ushort time, ushort torqueTicks) =>
            new byte[] { 0x20, events, (byte)(slope >> 8), (byte)slope, (byte)(time >> 8), (byte)time, (byte)(torqueTicks >> 8), (byte)torqueTicks };

        [Fact]
        public void PowerAndCadenceComeFromTwoPagesOnceTheZeroOffsetIsSettled()
        {
            CrankTorqueFrequencyComputation sample = null;
            EventHandler<CrankTorqueFrequencyComputation> changed = (_, s) => sample = s;
            var device = new CtfDevice(changed);

            // no offset yet: nothing is computed
            device.ProcessPageValue(new CtfMainDataPageValue(MainData(9, 200, 63000, 50)));
            device.ProcessPageValue(new CtfMainDataPageValue(MainData(10, 200, 65000, 100)));
            Assert.Null(sample);

            for (int i = 0; i < 5; i++)
            {
                // Five identical responses of 500 are what settle the offset here.
                device.ProcessPageValue(new CtfCalibrationResponseMainDataPageValue(CalibrationResponse(500)));
            }

            // one revolution in one second (the time stamp rolls over), 700 torque ticks against a
            // 500 Hz offset and a slope of 20 Nm/Hz: 10 Nm at 60 rpm
            device.ProcessPageValue(new CtfMainDataPageValue(MainData(11, 200, 1464, 800)));
            Assert.NotNull(sample);
            Assert.Equal(500u, sample.Offset);
            Assert.Equal(60, sample.Cadence, 6);
            Assert.Equal(10, sample.Torque, 6);
            Assert.Equal(20 * Math.PI, sample.Power, 6);
            // Keeps the handler delegate reachable until the assertions have run.
            GC.KeepAlive(changed);
        }
    }
}
