using System;

namespace PeldaRia.Utils.Clocks
{
    /// <summary>
    /// Monotonic time since this clock was created.
    /// </summary>
    public class ClockDefault : IClock
    {
        private readonly TimeSpan start = Clock.Now;

        public TimeSpan Now => Clock.Since(start);
    }
}
