/*
 * Tracks connection health for one multiplayer session from the state changes and latency samples
 * the network controller feeds in. Offline time adds up across offline periods: it counts from
 * construction until the first Connected state, and each read also includes any offline period
 * still open.
 */
using System;
using System.Collections.Generic;
using MPCommon.Model;

namespace Sydenor.Backend.Network.Monitoring
{
    /// <summary>
    /// Counts the connects, disconnects, offline time and latencies of one multiplayer session.
    /// </summary>
    public class MpSessionMonitor : IMpSessionMonitor
    {
        /// <summary>
        /// Starts offline, so the time before the first connection counts as offline time.
        /// </summary>
        private DateTime? offlineSince = DateTime.UtcNow;
        private TimeSpan offlineTime;
        private long latencySum;
        private int latencyCount;

        public int SuccessfulConnectCount { get; private set; }
        public int DisconnectCount { get; private set; }
        public Dictionary<DisconnectedReasonType, int> DisconnectReasons { get; } = new Dictionary<DisconnectedReasonType, int>();
        public int MaxLatency { get; private set; }
        /// <summary>
        /// Reports zero before any sample rather than dividing by zero.
        /// </summary>
        public double AvgLatency => latencyCount == 0 ? 0 : (double)latencySum / latencyCount;
        public TimeSpan TotalOfflineTime => offlineTime + (offlineSince.HasValue ? DateTime.UtcNow - offlineSince.Value : TimeSpan.Zero);

        public void OnStateChanged(ConnectionStateChangeEventArgs state)
        {
            if (state.ConnectionState == ConnectionStateType.Connected)
            {
                SuccessfulConnectCount++;
                if (offlineSince.HasValue) offlineTime += DateTime.UtcNow - offlineSince.Value;
                offlineSince = null;
            }
            else if (state.ConnectionState == ConnectionStateType.Disconnected && !offlineSince.HasValue)
            {
                // Reached only while online, so repeated Disconnected states count one drop once.
                DisconnectCount++;
                // A reason not yet seen leaves count at 0, so its first occurrence stores 1.
                DisconnectReasons.TryGetValue(state.DisconnectedReason, out var count);
                DisconnectReasons[state.DisconnectedReason] = count + 1;
                offlineSince = DateTime.UtcNow;
            }
        }

        public void OnLatency(int latency)
        {
            latencySum += latency;
            latencyCount++;
            MaxLatency = Math.Max(MaxLatency, latency);
        }
    }
}
