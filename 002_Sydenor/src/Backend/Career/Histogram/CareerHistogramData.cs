using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Sydenor.Backend.Career.Levels;

namespace Sydenor.Backend.Career.Histogram
{
    /// <summary>
    /// The career overview: share of riders per level, the rider's percentile and level history.
    /// </summary>
    [Serializable]
    public class CareerHistogramData
    {
        [JsonPropertyName("levelsDistribution")]
        public float[] LevelsDistribution { get; set; }

        [JsonPropertyName("percentile")]
        public int Percentile { get; set; }

        [JsonPropertyName("levelsHistory")]
        public List<CareerLevelCompletionData> LevelsHistory { get; set; }
    }
}
