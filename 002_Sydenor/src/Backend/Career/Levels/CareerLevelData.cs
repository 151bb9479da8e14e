using System;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Career.Levels
{
    /// <summary>
    /// One sublevel of the career tree: reached once the overall experience is at least Experience.
    /// </summary>
    [Serializable]
    public class CareerLevelData
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("title")]
        public string Title { get; set; }

        [JsonPropertyName("experience")]
        public int Experience { get; set; }

        [JsonPropertyName("badge")]
        public CareerBadgeData BadgeData { get; set; }
    }
}
