/*
 * Extends AppTrainingData with a double target value, serialised as "targetValue".
 */
using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.AppState.Models.Training
{
    public class AppTrainingFreeWorkoutData : AppTrainingData
    {
        [JsonPropertyName("targetValue")]
        public double TargetValue { get; set; }
    }
}
