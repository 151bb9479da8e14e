/*
 * Metric kinds; Fps is the only member, with value zero.
 */
namespace Sydenor.Backend.Logging.Metrics
{
    public enum MetricType
    {
        Fps
    }
}
