/*
 * Payloads of the start actions, read from JSON with camelCase names. Each subclass adds the
 * fields its kind of start needs on top of ItemId.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{
    /// <summary>
    /// Start request; ItemId is the id of the route, event or workout, as a string.
    /// </summary>
    public class CompAppStartTrainingAction
    {
        [JsonPropertyName("itemId")]
        public string ItemId { get; set; }
    }

    public class CompAppStartEventAction : CompAppStartTrainingAction
    {
        [JsonPropertyName("password")]
        public string Password { get; set; }
    }

    public class CompAppStartWorkoutAction : CompAppStartTrainingAction
    {
        /// <summary>
        /// A plain int, so a payload without routeId yields 0.
        /// </summary>
        [JsonPropertyName("routeId")]
        public int RouteId { get; set; }
    }

    public class CompAppStartControlWorkoutAction : CompAppStartTrainingAction
    {
        /// <summary>
        /// Both fields are nullable, so absent values stay null and can be told apart from zero.
        /// </summary>
        [JsonPropertyName("targetValue")]
        public double? TargetValue { get; set; }

        [JsonPropertyName("type")]
        public Sydenor.Backend.Workout.ControlWorkout.ControlWorkoutType? Type { get; set; }
    }
}
