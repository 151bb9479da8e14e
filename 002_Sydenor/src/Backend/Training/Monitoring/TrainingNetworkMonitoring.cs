using System;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.Analytics;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.AnalyticsNew.Training;
using Sydenor.Backend.Network.Monitoring;
using Sydenor.Backend.NetworkChecking.Model;

namespace Sydenor.Backend.Training.Monitoring
{
    public interface ITrainingNetworkMonitoring
    {
        void Send(Guid trainingSessionId);
    }

    /// <summary>
    /// Counts, over one ride, how often and how long the device's network was down, and sends it
    /// with the multiplayer session's connection figures as one analytics event.
    /// </summary>
    public class TrainingNetworkMonitoring : ITrainingNetworkMonitoring, IHandle<NetworkStatusChangedMessage>
    {
        private readonly IAnalyticEventManager analyticEventManager;
        private readonly IEventAggregator messenger;
        private readonly IMpSessionMonitor sessionMonitor;
        private DateTime? offlineSince;
        private TimeSpan offlineTime;
        private int disconnectCount;

        public TrainingNetworkMonitoring(IAnalyticEventManager analyticEventManager, IEventAggregator messenger, IMpSessionMonitor sessionMonitor)
        {
            this.analyticEventManager = analyticEventManager;
            this.messenger = messenger;
            this.sessionMonitor = sessionMonitor;
            messenger?.Subscribe(this);
        }

        public void Handle(NetworkStatusChangedMessage message)
        {
            var connected = message?.Status?.IsNetworkConnected ?? true;
            if (!connected && offlineSince == null)
            {
                offlineSince = DateTime.UtcNow;
                disconnectCount++;
            }
            else if (connected && offlineSince != null)
            {
                offlineTime += DateTime.UtcNow - offlineSince.Value;
                offlineSince = null;
            }
        }

        /// <summary>Sends the event once; the monitoring stops listening then.</summary>
        public void Send(Guid trainingSessionId)
        {
            messenger?.Unsubscribe(this);
            if (analyticEventManager == null)
                return;
            var offline = offlineTime + (offlineSince != null ? DateTime.UtcNow - offlineSince.Value : TimeSpan.Zero);
            new TrainingNetworkMonitoringDataEventCollector(analyticEventManager)
                .WithActivityId(trainingSessionId.ToString())
                .WithMpSuccessConnectionCount(sessionMonitor?.SuccessfulConnectCount ?? 0)
                .WithMpFailedConnectionCount(sessionMonitor?.DisconnectCount ?? 0)
                .WithMpOfflineTime(sessionMonitor?.TotalOfflineTime.TotalSeconds ?? 0)
                .WithMpMaxLatency(sessionMonitor?.MaxLatency ?? 0)
                .WithMpAvgLatency(sessionMonitor?.AvgLatency ?? 0)
                .WithDisconnectReason(sessionMonitor?.DisconnectReasons == null ? null
                    : string.Join(",", sessionMonitor.DisconnectReasons.Select(pair => $"{pair.Key}:{pair.Value}")))
                .WithDisconnectNetCount(disconnectCount)
                .WithNetworkOfflineTime(offline.TotalSeconds)
                .SendAsync()
                .AsyncCall();
        }
    }
}
