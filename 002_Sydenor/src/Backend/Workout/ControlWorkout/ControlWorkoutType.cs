/*
 * Control workout kinds, serialized by System.Text.Json through CamelCaseEnumConverter.
 */
using System.Text.Json.Serialization;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;

namespace Sydenor.Backend.Workout.ControlWorkout
{
    [JsonConverter(typeof(CamelCaseEnumConverter))]
    public enum ControlWorkoutType
    {
        Power,
        Slope
    }
}
