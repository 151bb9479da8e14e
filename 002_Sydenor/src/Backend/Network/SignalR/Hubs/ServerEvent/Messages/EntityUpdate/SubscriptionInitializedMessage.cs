/*
 * Server event built from an entity update that keeps only FirebaseUid; Name and ItemId are
 * dropped.
 */
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Models;

namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate
{
  public class SubscriptionInitializedMessage : IServerEventMessage
  {
    public string FirebaseUid { get; }

    public SubscriptionInitializedMessage(EntityUpdateMessageData data)
    {
      FirebaseUid = data.FirebaseUid;
    }
  }
}
