/*
 * Runtime data of riders: OnRiderAdded takes a peer id and rider, UpdateRidersRuntimeData applies
 * a message to a rider and returns a bool, and connect and disconnect events carry the rider.
 */
using System;
using MPCommon.Messages;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Multiplayer.DataAdapter
{
    public interface IRuntimeDataAdapter : IDataAdapter, IDisposable
    {
        event Action<NetRider> RiderConnected;
        event Action<NetRider> RiderDisconnected;

        void OnRiderAdded(int peerId, NetRider rider);
        bool UpdateRidersRuntimeData(NetRider rider, RiderRuntimeData infoRequestMsg);
        bool HasData { get; }
    }
}
