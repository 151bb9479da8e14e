/*
 * Holds the status string from a goal claim JSON response; StateOk is the "OK" value that Status
 * can be compared against.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Goal.Model
{
    public class ClaimGoalResponseData
    {
        public const string StateOk = "OK";

        [JsonPropertyName ("status")]
        public string Status { get; set; }
    }
}
