namespace Sydenor.Backend.Device.Ble.Csc
{
    /// <summary>
    /// Revolutions per second from the cumulative revolution count and the time of the last
    /// revolution event that the speed-and-cadence and cycling power measurements send. Both
    /// counters wrap around; a frame with no new event gives no rate.
    /// </summary>
    public class RevolutionRate
    {
        private readonly double ticksPerSecond;
        private readonly uint countMask;
        private uint? lastCount;
        private ushort lastEventTime;

        public RevolutionRate(double ticksPerSecond, bool sixteenBitCount)
        {
            this.ticksPerSecond = ticksPerSecond;
            countMask = sixteenBitCount ? ushort.MaxValue : uint.MaxValue;
        }

        public double? Next(uint count, ushort eventTime)
        {
            var ticks = (ushort)(eventTime - lastEventTime);
            var first = lastCount == null;
            double? rate = first || ticks == 0 ? null : ((count - lastCount.Value) & countMask) * ticksPerSecond / ticks;
            if (first || ticks != 0)
            {
                lastCount = count;
                lastEventTime = eventTime;
            }

            return rate;
        }
    }
}
