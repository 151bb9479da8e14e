/*
 * JSON payload of a content-update server event: the changed content addresses plus a firebaseUid,
 * bound by the attribute names.
 */
using System.Text.Json.Serialization;
using ArApp.Bff.Model.Content;
using JetBrains.Annotations;

namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.ContentUpdated
{
  [UsedImplicitly]
  public record ContentUpdatedMessageData
  {
    [JsonPropertyName("addresses")]
    public ContentAddress[] Addresses { get; set; }

    [JsonPropertyName("firebaseUid")]
    public string FirebaseUid { get; set; }
  }
}
