/*
 * Takes one MetricsSeriesData per call and returns nothing, unlike the client's async array send.
 */
using Sydenor.Backend.Logging.Datadog.V2.Model;

namespace Sydenor.Backend.Logging.Metrics
{
    public interface IMetricSender
    {
        void SendMetric(MetricsSeriesData metric);
    }
}
