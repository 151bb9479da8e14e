using System.Text.Json.Serialization;

namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction
{
    /// <summary>
    /// Payload of a ride-next dialog action: the position of the tile chosen in the companion.
    /// </summary>
    public class RideNextDialogActionData
    {
        [JsonPropertyName("selectedItemIndex")]
        public int SelectedItemIndex { get; set; }
    }
}
