using System;

namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    /// <summary>
    /// Cadence, torque and power from two successive CTF pages. Over the elapsed time between
    /// their crank events the torque frequency is the torque ticks per second less the zero
    /// Offset; torque is that frequency over the slope, and power is torque times the angular
    /// speed of the crank.
    /// </summary>
    public class CrankTorqueFrequencyComputation
    {
        private const double TimeStampTicksPerSecond = 2000;

        private CrankTorqueFrequency? previous;

        /// <summary>
        /// Torque frequency (Hz) of the unloaded crank; no power is computed until it is known.
        /// </summary>
        public uint? Offset { get; set; }

        /// <summary>Revolutions per minute.</summary>
        public double Cadence { get; private set; }

        /// <summary>Newton metres.</summary>
        public double Torque { get; private set; }

        /// <summary>Watts.</summary>
        public double Power { get; private set; }

        /// <summary>
        /// Takes the next page; true when it carries a new crank event and the values were
        /// computed again.
        /// </summary>
        public bool Process(CrankTorqueFrequency page)
        {
            var last = previous;
            previous = page;
            if (last is not { } before)
            {
                return false;
            }

            int revolutions = (byte)(page.UpdateEventCount - before.UpdateEventCount);
            int elapsedTicks = (ushort)(page.TimeStamp - before.TimeStamp);
            if (revolutions == 0 || elapsedTicks == 0 || page.Slope == 0 || !Offset.HasValue)
            {
                return false;
            }

            double elapsedSeconds = elapsedTicks / TimeStampTicksPerSecond;
            int torqueTicks = (ushort)(page.TorqueTicksStamp - before.TorqueTicksStamp);
            double torqueFrequency = torqueTicks / elapsedSeconds - Offset.Value;

            Cadence = 60 * revolutions / elapsedSeconds;
            Torque = torqueFrequency / (page.Slope / 10.0);
            Power = Torque * Cadence * Math.PI / 30;
            return true;
        }
    }
}
