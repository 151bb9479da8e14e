/*
 * JSON model of a quest reward badge, with id, title and url mapped from lower-case JSON names.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.QuestLog.Model
{
    public class QuestRewardBadgeData
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }
        
        [JsonPropertyName("title")]
        public string Title { get; set; }
        
        [JsonPropertyName("url")]
        public string Url { get; set; }
    }
}
