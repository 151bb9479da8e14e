/*
 * Server event built from an entity update that keeps only ItemId, as the notification id. Null
 * data throws NullReferenceException.
 */
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Models;

namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate
{
  public class NotificationCreatedMessage : IServerEventMessage
  {
    public string NotificationId { get; }

    public NotificationCreatedMessage(EntityUpdateMessageData data)
    {
      NotificationId = data.ItemId;
    }
  }
}
