/*
 * One goal entry, an id and a numeric value, used both for target definitions and for user
 * progress.
 */
using System;
using System.Text.Json.Serialization;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;

namespace Sydenor.Backend.Career.Achievements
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
