/*
 * One goal entry, an id plus a double value, used both for an achievement's target and for its
 * progress.
 */
using System;
using System.Text.Json.Serialization;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;

namespace Sydenor.Backend.Achievement
{
    [Serializable]
    public class CareerAchievementGoalData
    {
        [JsonPropertyName("goalId")]
        public string Id;
        
        [JsonPropertyName("value")]
        [JsonConverter(typeof(NullSkipConverter<double>))]
        public double Value;
    }
}
