/*
 * Server event for an invitation change, keyed by the item id, with Created marking a new
 * invitation (false by default).
 */
using System;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Models;

namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate
{
  public class EventInvitationUpdatedMessage : IServerEventMessage
  {
    public string InvitationId { get; }
    public bool Created { get; }

    public EventInvitationUpdatedMessage(EntityUpdateMessageData data, bool created = false): this(data?.ItemId)
    {
      Created = created;
    }

    public EventInvitationUpdatedMessage(string invitationID)
    {
      if (string.IsNullOrEmpty(invitationID))
      {
        // Both constructors end here, so null data, a null id or an empty id all throw this
        // exception.
        throw new ArgumentNullException(nameof(invitationID));
      }

      InvitationId = invitationID;
    }
  }
}
