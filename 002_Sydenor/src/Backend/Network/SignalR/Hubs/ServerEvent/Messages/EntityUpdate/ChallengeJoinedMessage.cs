/*
 * Server event built from an entity update: copies FirebaseUid and takes ItemId as the challenge
 * id. Null data throws NullReferenceException.
 */
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Models;

namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate
{
  public class ChallengeJoinedMessage : IServerEventMessage
  {
    public string FirebaseUid { get; }
    public string ChallengeId { get; }

    public ChallengeJoinedMessage(EntityUpdateMessageData data)
    {
      FirebaseUid = data.FirebaseUid;
      ChallengeId = data.ItemId;
    }
  }
}
