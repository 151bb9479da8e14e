using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Career.Levels
{
    /// <summary>
    /// A main level of the career tree with its colour and ordered sublevels.
    /// </summary>
    [Serializable]
    public class CareerMainLevelData
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("title")]
        public string Title { get; set; }

        [JsonPropertyName("color")]
        public string Color { get; set; }

        [JsonPropertyName("badge")]
        public CareerBadgeData BadgeData { get; set; }

        [JsonPropertyName("sublevels")]
        public List<CareerLevelData> Sublevels { get; set; } = new List<CareerLevelData>();
    }
}
