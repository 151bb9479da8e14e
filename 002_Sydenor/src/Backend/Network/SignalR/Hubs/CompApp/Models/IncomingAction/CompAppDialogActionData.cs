using System.Text.Json;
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

        [JsonPropertyName("data")]
        public JsonElement? RawData { get; set; }

        [JsonIgnore]
        public AppTrainingSessionDialogType Dialog => Type;

        /// <summary>
        /// The dialog's own payload, typed by the dialog; null for dialogs that carry none.
        /// </summary>
        [JsonIgnore]
        public object Data => Type == AppTrainingSessionDialogType.RideNextDialog && RawData is { ValueKind: JsonValueKind.Object } raw
            ? raw.Deserialize<RideNextDialogActionData>() : null;
    }
}
