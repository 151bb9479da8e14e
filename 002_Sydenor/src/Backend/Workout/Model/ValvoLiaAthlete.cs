/*
 * Serializable athlete record with id, weight in kilograms, birth year and gender; gender goes
 * through StringToEnumConverter when handled by System.Text.Json.
 */
using System;
using System.Text.Json.Serialization;
using Sydenor.Backend.User;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters;

namespace Sydenor.Backend.Workout.Model
{
    [Serializable]
    public class ValvoLiaAthlete
    {
        public string Id { get; set; }
        public double WeightKg { get; set; }
        public int BirthYear { get; set; }

        [JsonConverter(typeof(StringToEnumConverter<UserGender>))]
        public UserGender Gender { get; set; }
    }
}
