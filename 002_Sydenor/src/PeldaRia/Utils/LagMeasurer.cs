using System;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Counts lags: frames that take badCut times longer than the usual frame. The usual frame time
    /// starts at goodInterval (ms) and follows the frames under goodCut times it, each weighing
    /// 1 - goodReduction. A gap of badInterval ms or more is a pause, not a lag.
    /// </summary>
    public class LagMeasurer
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IClock clock;
        private readonly double goodReduction;
        private readonly double goodCut;
        private readonly double badCut;
        private readonly double badInterval;
        private readonly bool logAllLags;
        private double usualInterval;
        private TimeSpan? lastFrame;

        public int LagsCount { get; private set; }

        public LagMeasurer(double goodInterval, double goodReduction, double goodCut, double badCut, double badInterval, bool logAllLags, IClock clock = null)
        {
            usualInterval = goodInterval;
            this.goodReduction = goodReduction;
            this.goodCut = goodCut;
            this.badCut = badCut;
            this.badInterval = badInterval;
            this.logAllLags = logAllLags;
            this.clock = clock ?? Clock.ClockInstance;
        }

        public void ResetStartTime()
        {
            lastFrame = null;
        }

        public void RecordFrame(bool ignore)
        {
            var now = clock.Now;
            var previous = lastFrame;
            lastFrame = now;
            if (ignore || previous == null) return;

            double interval = (now - previous.Value).TotalMilliseconds;
            if (interval >= badInterval) return;
            if (interval < usualInterval * goodCut)
            {
                usualInterval = usualInterval * goodReduction + interval * (1 - goodReduction);
            }
            if (interval > usualInterval * badCut)
            {
                LagsCount++;
                if (logAllLags) Log.Debug("Lag of {Interval} ms, usual frame {Usual} ms", interval, usualInterval);
            }
        }
    }
}
