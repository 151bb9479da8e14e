namespace Sydenor.Backend.Logging.Datadog.V2.Model
{
    /// <summary>
    /// One metric series of the Datadog v2 metrics intake: name, type, points and tags.
    /// </summary>
    public class MetricsSeriesData
    {
        public string Metric { get; set; }
        public MetricSeriesType Type { get; set; }
        public MetricPointData[] Points { get; set; }
        public string[] Tags { get; set; }
    }

    public class MetricPointData
    {
        public long Timestamp { get; set; }
        public double Value { get; set; }
    }
}
