using System;
using MPCommon.Messages;
using Sydenor.Backend.Kudos;

namespace Sydenor.Backend.Multiplayer.DataAdapter.Basic
{
    /// <summary>
    /// Hands received kudos on with the sender's uid; kudos from an unknown peer are dropped.
    /// </summary>
    public class BasicKudosDataAdapter : IKudosDataAdapter
    {
        public event Action<KudosReceivedMessage> KudosReceived;

        public void ReceiveKudos(KudosDataMessage msg, IPeerToFirebaseMapper peerToFirebaseMapper)
        {
            if (peerToFirebaseMapper.TryGetFirebaseUidByPeerId(msg.SenderPeerId, out var senderFirebaseUid))
                KudosReceived?.Invoke(new KudosReceivedMessage(senderFirebaseUid, msg.Type));
        }

        public void Dispose()
        {
            KudosReceived = null;
        }
    }
}
