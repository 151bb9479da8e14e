using System;
using MPCommon.Messages;
using Sydenor.Backend.Kudos;

namespace Sydenor.Backend.Multiplayer.DataAdapter.Basic
{
    /// <summary>
    /// Kudos adapter for spectators, who take no kudos: received ones are dropped.
    /// </summary>
    public class DummyKudosDataAdapter : IKudosDataAdapter
    {
        public event Action<KudosReceivedMessage> KudosReceived { add { } remove { } }

        public void ReceiveKudos(KudosDataMessage msg, IPeerToFirebaseMapper peerToFirebaseMapper) { }

        public void Dispose() { }
    }
}
