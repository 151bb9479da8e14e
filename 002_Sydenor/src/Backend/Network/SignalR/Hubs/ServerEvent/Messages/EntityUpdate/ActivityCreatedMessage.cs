/*
 * Server event built from an entity update: copies FirebaseUid and takes ItemId as the activity
 * id. Null data throws NullReferenceException.
 */
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Models;

namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate
{
  public class ActivityCreatedMessage : IServerEventMessage
  {
    public string FirebaseUid { get; }
    public string ActivityId { get; }

    public ActivityCreatedMessage(EntityUpdateMessageData data)
    {
      FirebaseUid = data.FirebaseUid;
      ActivityId = data.ItemId;
    }
  }
}
