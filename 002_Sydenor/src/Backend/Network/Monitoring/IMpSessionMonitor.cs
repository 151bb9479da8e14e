/*
 * Session statistics on top of IMpMonitor: successful connect and disconnect counts, disconnects
 * per reason, maximum and average latency, and total offline time.
 */
using System;
using System.Collections.Generic;
using MPCommon.Monitoring;
using MPCommon.Model;

namespace Sydenor.Backend.Network.Monitoring
{
    public interface IMpSessionMonitor : IMpMonitor
    {
        int SuccessfulConnectCount { get; }
        int DisconnectCount { get; }
        Dictionary<DisconnectedReasonType, int> DisconnectReasons { get; }
        int MaxLatency { get; }
        double AvgLatency { get; }
        TimeSpan TotalOfflineTime { get; }
    }
}
