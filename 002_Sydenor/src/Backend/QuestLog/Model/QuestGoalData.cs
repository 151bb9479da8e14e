/*
 * JSON model of one quest goal: an id, a completion flag, a deep link, and a string-array value
 * read through NullableStringArrayConverter.
 */
using System.Text.Json.Serialization;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters;

namespace Sydenor.Backend.QuestLog.Model
{
    public class QuestGoalData
    {
        [JsonPropertyName("goalId")]
        public string Id { get; set; }

        [JsonPropertyName("value")]
        [JsonConverter(typeof(NullableStringArrayConverter))]
        public string[] Value { get; set; }
        
        [JsonPropertyName("isCompleted")]
        public bool IsComplete { get; set; }
        
        [JsonPropertyName("deepLink")]
        public string DeepLinkUrl { get; set; }
    }
}
