/*
 * Turns performance test samples into gauge metrics. Each subclass only names its metric, and the
 * base class sends every appended value at once as one point stamped with the current time and
 * tags. LogMetricSender delivers a metric by writing one log event per point, so metrics travel
 * through the normal logging path.
 */
using System;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend.Logging.Datadog.V2.Model;

namespace Sydenor.Backend.Logging.Metrics.PerformanceTest
{
    /// <summary>
    /// Sends each sample of a performance test as one gauge point, tagged with the current
    /// logging tags (the test id and route among them); the name says how the points are read.
    /// </summary>
    public abstract class PerformanceTestMetricCollector
    {
        private readonly ILoggingMetadataManager metadataManager;
        private readonly IMetricSender sender;

        protected abstract string MetricName { get; }

        protected PerformanceTestMetricCollector(ILoggingMetadataManager metadataManager, IMetricSender sender)
        {
            this.metadataManager = metadataManager;
            this.sender = sender;
        }

        /// <summary>
        /// Nothing is buffered: each value becomes its own send. The timestamp is in whole seconds,
        /// so two samples in the same second share a timestamp.
        /// </summary>
        public void Append(double value)
        {
            sender.SendMetric(new MetricsSeriesData
            {
                Metric = MetricName,
                Type = MetricSeriesType.Gauge,
                Points = new[] { new MetricPointData { Timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Value = value } },
                Tags = metadataManager?.GetCurrentTagsEnum()
            });
        }
    }

    public class AvgFpsPerformanceTestMetricCollector : PerformanceTestMetricCollector
    {
        protected override string MetricName => "performance_test.avg_fps";
        public AvgFpsPerformanceTestMetricCollector(ILoggingMetadataManager metadataManager, IMetricSender sender) : base(metadataManager, sender) { }
    }

    public class LagsPerformanceTestMetricCollector : PerformanceTestMetricCollector
    {
        protected override string MetricName => "performance_test.lags";
        public LagsPerformanceTestMetricCollector(ILoggingMetadataManager metadataManager, IMetricSender sender) : base(metadataManager, sender) { }
    }

    public class MaxGpuMemoryPerformanceTestMetricCollector : PerformanceTestMetricCollector
    {
        protected override string MetricName => "performance_test.max_gpu_memory";
        public MaxGpuMemoryPerformanceTestMetricCollector(ILoggingMetadataManager metadataManager, IMetricSender sender) : base(metadataManager, sender) { }
    }

    public class MaxTotalMemoryPerformanceTestMetricCollector : PerformanceTestMetricCollector
    {
        protected override string MetricName => "performance_test.max_total_memory";
        public MaxTotalMemoryPerformanceTestMetricCollector(ILoggingMetadataManager metadataManager, IMetricSender sender) : base(metadataManager, sender) { }
    }

    /// <summary>Writes metrics to the log, where the log shipping carries them on.</summary>
    public class LogMetricSender : IMetricSender
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public void SendMetric(MetricsSeriesData metric)
        {
            // A null Points array logs nothing; otherwise each point is logged separately with the
            // metric's name and tags.
            foreach (var point in metric.Points ?? Array.Empty<MetricPointData>())
            {
                Log.ForInfoEvent().Message("Metric {Metric}", metric.Metric)
                   .Property("Value", point.Value).Property("Timestamp", point.Timestamp)
                   .Property("Tags", metric.Tags).Log();
            }
        }
    }
}
