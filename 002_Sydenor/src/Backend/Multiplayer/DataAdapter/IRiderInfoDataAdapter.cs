/*
 * Holds remote rider info looked up by int id, maps peers to Firebase uids, and announces riders
 * added, updated and removed.
 */
using System;
using MPCommon.Messages;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Multiplayer.DataAdapter
{
    public interface IRiderInfoDataAdapter : IPeerToFirebaseMapper, IDataAdapter, IDisposable
    {
        event Action<NetRider> RiderUpdated;
        /// <summary>
        /// Has the same (int, NetRider) shape as OnRiderAdded(peerId, rider) on the runtime and
        /// splits adapters, so either method can be subscribed to it directly.
        /// </summary>
        event Action<int, NetRider> RiderAdded;
        event Action<NetRider> RiderRemoved;

        int RidersCount { get; }

        void AddOrUpdateRiderInfo(RiderInfo info);
        bool RemoveInactiveUsers();
        NetRider GetRider(int id);
        bool HasData { get; }
        void OnRiderDisconnected(NetRider netRider);
        void ForceRemoveAll();
    }
}
