/*
 * Consent overview read from JSON; a converter maps the status string to TosStatus, next to the
 * latest effective term id.
 */
using System.Text.Json.Serialization;
using Sydenor.Backend.Tos.Model;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters;

namespace Sydenor.Backend.Tos.Model
{
    public class TosOverviewData
    {
        [JsonPropertyName("status")]
        [JsonConverter(typeof(StringToEnumConverter<TosStatus>))]
        public TosStatus Status { get; set; }
  
        [JsonPropertyName("latestEffectiveTermId")]
        public int LatestEffectiveTermId { get; set; }
    }
}
