using System;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Career.Levels
{
    /// <summary>
    /// When the rider reached a level.
    /// </summary>
    [Serializable]
    public class CareerLevelCompletionData
    {
        [JsonPropertyName("levelId")]
        public string LevelId { get; set; }

        [JsonPropertyName("reachedAt")]
        public DateTime? ReachedAt { get; set; }

        /// <summary>
        /// How long the rider took to complete the level.
        /// </summary>
        [JsonPropertyName("duration")]
        public TimeSpan Duration { get; set; }
    }
}
