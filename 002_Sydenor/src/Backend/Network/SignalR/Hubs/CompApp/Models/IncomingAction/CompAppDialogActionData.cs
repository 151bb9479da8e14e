using System.Text.Json.Serialization;
using Sydenor.Backend.Network.SignalR.AppState.Models;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{
    /// <summary>
    /// The button pressed in the companion on a dialog of the given type.
    /// </summary>
    public class CompAppDialogActionData
    {
        [JsonPropertyName("type")]
        public AppTrainingSessionDialogType Type { get; set; }

        [JsonPropertyName("action")]
        public CompAppDialogActionType Action { get; set; }

        [JsonIgnore]
        public AppTrainingSessionDialogType Dialog => Type;
    }
}
