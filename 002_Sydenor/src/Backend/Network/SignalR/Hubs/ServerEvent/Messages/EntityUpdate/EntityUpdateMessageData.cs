/*
 * JSON shape shared by entity-update server events: an event name, the firebaseUid, and itemId,
 * which the message classes read as the affected item's id.
 */
using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate
{
  [UsedImplicitly]
  public record EntityUpdateMessageData
  {
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("firebaseUid")]
    public string FirebaseUid { get; set; }

    [JsonPropertyName("itemId")]
    public string ItemId { get; set; }
  }
}
