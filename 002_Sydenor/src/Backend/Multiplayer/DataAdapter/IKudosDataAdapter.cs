/*
 * Adapter that takes kudos data messages, with a peer-to-Firebase mapper given per call, and
 * exposes a KudosReceived event carrying a received-kudos message.
 */
using System;
using Sydenor.Backend.Kudos;
using MPCommon.Messages;

namespace Sydenor.Backend.Multiplayer.DataAdapter
{
    public interface IKudosDataAdapter : IDataAdapter, IDisposable
    {
        event Action<KudosReceivedMessage> KudosReceived;

        void ReceiveKudos(KudosDataMessage msg, IPeerToFirebaseMapper peerToFirebaseMapper);
    }
}
