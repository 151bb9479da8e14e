using System;
using System.Diagnostics;

namespace PeldaRia.Utils.Clocks
{
    /// <summary>
    /// Monotonic app time: the time since the app started, unaffected by changes of the wall clock.
    /// </summary>
    public static class Clock
    {
        private static readonly Stopwatch Stopwatch = Stopwatch.StartNew();

        public static readonly IClock ClockInstance = new MonotonicClock();

        public static TimeSpan Now => Stopwatch.Elapsed;

        public static TimeSpan Since(TimeSpan timestamp) => Now - timestamp;

        public static double SecondsSince(TimeSpan timestamp) => Since(timestamp).TotalSeconds;

        private sealed class MonotonicClock : IClock
        {
            public TimeSpan Now => Clock.Now;
        }
    }
}
