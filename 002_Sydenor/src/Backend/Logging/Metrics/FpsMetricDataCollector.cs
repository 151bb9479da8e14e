/*
 * Collects frame rate samples and logs their summary as an Fps metric. Update is meant to run
 * every frame: it takes at most one sample per new frame index and calls Send once SendInterval
 * has passed. Send logs the average, minimum, maximum and sample count with the current tags, then
 * starts a new window. Dispose sends whatever is still pending. DummyMetricDataCollector does
 * nothing.
 */
using System;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Performance;

namespace Sydenor.Backend.Logging.Metrics
{
    /// <summary>
    /// Samples the frame rate once per frame and, every SendInterval, logs its average, minimum
    /// and maximum as a metric event with the current logging tags.
    /// </summary>
    public class FpsMetricDataCollector : IMetricDataCollector
    {
        public static readonly TimeSpan SendInterval = TimeSpan.FromMinutes(1);
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IFpsCounter fpsCounter;
        private readonly ILoggingMetadataManager metadataManager;
        private readonly IClock clock;
        private TimeSpan lastSend;
        /// <summary>
        /// Starting at -1 ensures the first Update always takes a sample.
        /// </summary>
        private long lastFrameIndex = -1;
        private int count;
        /// <summary>
        /// min starts at double.MaxValue so the first sample always lowers it. Samples of 50, 60
        /// and 70 give Avg 60, Min 50, Max 70 and Samples 3.
        /// </summary>
        private double sum, min = double.MaxValue, max;

        public FpsMetricDataCollector(IFpsCounter fpsCounter, ILoggingMetadataManager metadataManager, IClock clock)
        {
            this.fpsCounter = fpsCounter;
            this.metadataManager = metadataManager;
            this.clock = clock;
            lastSend = clock.Now;
        }

        public void Append(double value)
        {
            count++;
            sum += value;
            min = Math.Min(min, value);
            max = Math.Max(max, value);
        }

        public void Update()
        {
            // Comparing frame indexes keeps a frame from being counted twice when Update runs more
            // than once in it.
            if (fpsCounter.FrameIndex != lastFrameIndex)
            {
                lastFrameIndex = fpsCounter.FrameIndex;
                Append(fpsCounter.Fps);
            }

            // With lastSend at 0 s, an Update at 60 s or later sends.
            if (clock.Now - lastSend >= SendInterval)
            {
                Send();
            }
        }

        public void Send()
        {
            // The window restarts even when there were no samples, so an empty minute is never
            // logged.
            lastSend = clock.Now;
            if (count == 0)
            {
                return;
            }

            Log.ForInfoEvent().Message("Metric {Metric}", MetricType.Fps)
               .Property("Avg", sum / count).Property("Min", min).Property("Max", max).Property("Samples", count)
               .Property("Tags", metadataManager?.GetCurrentTagsEnum()).Log();
            count = 0;
            sum = 0;
            min = double.MaxValue;
            max = 0;
        }

        public void Dispose() => Send();
    }

    /// <summary>Collects nothing: used where no metric manager is registered.</summary>
    public class DummyMetricDataCollector : IMetricDataCollector
    {
        public void Append(double value) { }
        public void Update() { }
        public void Send() { }
        public void Dispose() { }
    }
}
