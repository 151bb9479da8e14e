using System;
using System.Collections.Generic;
using MPCommon.Messages;
using Sydenor.Backend.Multiplayer.Metrics;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Multiplayer.DataAdapter.Basic
{
    /// <summary>
    /// Applies runtime data to the net riders. A rider counts as connected from its first runtime
    /// data until a Disconnected status arrives.
    /// </summary>
    public class BasicRuntimeDataAdapter : IRuntimeDataAdapter
    {
        private readonly IRuntimeDataMetrics metrics;
        private readonly HashSet<NetRider> connected = new HashSet<NetRider>();

        public BasicRuntimeDataAdapter(IRuntimeDataMetrics metrics)
        {
            this.metrics = metrics;
        }

        public event Action<NetRider> RiderConnected;
        public event Action<NetRider> RiderDisconnected;

        public bool HasData { get; private set; }

        public void OnRiderAdded(int peerId, NetRider rider)
        {
        }

        /// <summary>
        /// False when the rider is not known yet, so the data is not applied.
        /// </summary>
        public bool UpdateRidersRuntimeData(NetRider rider, RiderRuntimeData data)
        {
            if (rider == null) return false;
            HasData = true;
            if (data.Status == RiderStatus.Disconnected)
            {
                if (connected.Remove(rider))
                    RiderDisconnected?.Invoke(rider);
                return true;
            }

            Apply(rider, data);
            metrics?.RiderUpdated(rider);
            if (connected.Add(rider))
                RiderConnected?.Invoke(rider);
            return true;
        }

        protected virtual void Apply(NetRider rider, RiderRuntimeData data) => rider.UpdateWithNetworkData(data);

        public void Dispose()
        {
            connected.Clear();
        }
    }
}
