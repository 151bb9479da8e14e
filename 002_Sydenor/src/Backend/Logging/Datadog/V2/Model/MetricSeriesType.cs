/*
 * Metric series kinds, JSON-converted through the named CamelCaseEnumConverter; Unspecified is
 * zero, so it is the default value.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Logging.Datadog.V2.Model
{
    [JsonConverter(typeof(Sydenor.PeldaRia.ThirdParty.SystemTextJson.CamelCaseEnumConverter))]
    public enum MetricSeriesType
    {
        Unspecified = 0,
        Count = 1,
        Rate = 2,
        Gauge = 3,
    }
}
