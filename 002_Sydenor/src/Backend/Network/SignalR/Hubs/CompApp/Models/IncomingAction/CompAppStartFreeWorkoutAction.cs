/*
 * Adds an int targetValue to CompAppStartTrainingAction; a fractional JSON number fails to
 * deserialise into it.
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{
    public class CompAppStartFreeWorkoutAction : CompAppStartTrainingAction
    {
        [JsonPropertyName("targetValue")]
        public int TargetValue { get; set; }
    }
}
