/*
 * Collects network statistics for one training session and sends them once as an analytics event.
 * Handle receives status messages through the event aggregator and tracks device outages as a
 * count and an accumulated duration. Send combines these with the multiplayer session monitor's
 * counters and latencies, adds any outage still running, starts the send without awaiting it and
 * then disposes the subscriber, so one instance serves one session.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.Analytics;
using PeldaRia.Utils.Threading;
using Sydenor.Backend;
using Sydenor.Backend.AnalyticsNew.Training;
using Sydenor.Backend.Network.Monitoring;
using Sydenor.Backend.NetworkChecking.Model;

namespace Sydenor.UI.Training.Monitoring
{
    public interface ITrainingNetworkMonitoring
    {
        void Send(Guid trainingSessionId);
    }

    /// <summary>
    /// Network quality of one multiplayer ride: the session monitor's connection counts and
    /// latencies, and how often and how long the device itself was offline, sent once as the
    /// activity's network event.
    /// </summary>
    public class TrainingNetworkMonitoring : EventAggregatorSubscriber, ITrainingNetworkMonitoring, IHandle<NetworkStatusChangedMessage>
    {
        private readonly IAnalyticEventManager analyticEventManager;
        private readonly IMpSessionMonitor sessionMonitor;
        private int networkDisconnectCount;
        private TimeSpan networkOfflineTime;
        /// <summary>
        /// Non-null only while the device is offline, holding the UTC time the current outage
        /// began.
        /// </summary>
        private DateTime? offlineSince;

        public TrainingNetworkMonitoring(IAnalyticEventManager analyticEventManager, IEventAggregator messenger,
            IMpSessionMonitor sessionMonitor) : base(messenger)
        {
            this.analyticEventManager = analyticEventManager;
            this.sessionMonitor = sessionMonitor;
        }

        public void Handle(NetworkStatusChangedMessage message)
        {
            // A missing message or status counts as connected. Repeated offline messages within
            // one outage are ignored because offlineSince is already set: offline, offline, online
            // adds 1 to the count and the time from the first offline to the online.
            var connected = message?.Status?.IsNetworkConnected ?? true;
            if (!connected && offlineSince == null)
            {
                networkDisconnectCount++;
                offlineSince = DateTime.UtcNow;
            }
            else if (connected && offlineSince != null)
            {
                networkOfflineTime += DateTime.UtcNow - offlineSince.Value;
                offlineSince = null;
            }
        }

        public void Send(Guid trainingSessionId)
        {
            // An outage still open at send time is counted up to now: 30 s of closed outages plus
            // one begun 5 s ago reports 35 s.
            var offline = networkOfflineTime + (offlineSince != null ? DateTime.UtcNow - offlineSince.Value : TimeSpan.Zero);
            // Reasons with a zero count are dropped, so counts of 2 and 0 leave only the first
            // reason, written as key:2; a missing monitor or reason map gives an empty string.
            var reasons = sessionMonitor?.DisconnectReasons == null
                ? ""
                : string.Join(",", sessionMonitor.DisconnectReasons.Where(r => r.Value > 0).Select(r => $"{r.Key}:{r.Value}"));

            new TrainingNetworkMonitoringDataEventCollector(analyticEventManager)
                .WithActivityId(trainingSessionId.ToString())
                .WithMpSuccessConnectionCount(sessionMonitor?.SuccessfulConnectCount ?? 0)
                .WithMpFailedConnectionCount(sessionMonitor?.DisconnectCount ?? 0)
                .WithMpOfflineTime(sessionMonitor?.TotalOfflineTime.TotalSeconds ?? 0)
                .WithMpMaxLatency(sessionMonitor?.MaxLatency ?? 0)
                .WithMpAvgLatency(sessionMonitor?.AvgLatency ?? 0)
                .WithDisconnectReason(reasons)
                .WithDisconnectNetCount(networkDisconnectCount)
                .WithNetworkOfflineTime(offline.TotalSeconds)
                .SendAsync()
                .AsyncCall();
            // Dispose runs as soon as the send is started, not when it completes, because
            // SendAsync is not awaited.
            Dispose();
        }
    }
}
