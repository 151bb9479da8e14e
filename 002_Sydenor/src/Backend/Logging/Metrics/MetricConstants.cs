/*
 * Named interval strings; the Resolving constant's text is ResolvedAt, not Resolving.
 */
namespace Sydenor.Backend.Logging.Metrics
{
    public static class MetricConstants
    {
        public static class Intervals
        {
            public const string InQueue = "InQueueTime";
            public const string Resolving = "ResolvedAt";
        }
    }
}
