/*
 * Gathers multiplayer and network statistics for one ride and sends them as the
 * "activity_network_event" analytics event. Each fluent With method writes its value twice: as a
 * named parameter on the analytics collector, and into a private struct. That struct is used only
 * to log the same figures after a successful send. Callers chain the With methods and then await
 * SendAsync, and the event goes out only if an activity id was set with a value.
 */
using System;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Analytics;
using PeldaRia.Logging;

namespace Sydenor.Backend.AnalyticsNew.Training
{
    public class TrainingNetworkMonitoringDataEventCollector : ITrainingNetworkMonitoringDataEventCollector
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IAnalyticEventDataCollector eventDataCollector;

        /// <summary>
        /// A mutable mirror of the sent parameters. The With methods assign its properties in
        /// place, so it must stay a non-readonly field of this struct type.
        /// </summary>
        private TrainingNetworkMonitoringEventData trainingNetworkMonitoringEventData;

        private struct TrainingNetworkMonitoringEventData
        {
            public string ActivityId { get; set; }
            public int MpSuccessConnectionCount { get; set; }
            public int MpFailedConnectionCount { get; set; }
            public double MpOfflineTime { get; set; }
            public int MpMaxLatency { get; set; }
            public double MpAvgLatency { get; set; }
            public string DisconnectReasons { get; set; }
            public int DisconnectNetCount { get; set; }
            public double NetworkOfflineTime { get; set; }
        }

        public TrainingNetworkMonitoringDataEventCollector(IAnalyticEventManager analyticEventManager)
        {
            // Throws ArgumentNullException both when the manager is null and when it returns no
            // collector, since both cases reach the ?? branch.
            eventDataCollector = analyticEventManager?.CreateEventDataCollector("activity_network_event")
                                ?? throw new ArgumentNullException(nameof(analyticEventManager));
            // The schema version is set once here for every send from this instance.
            eventDataCollector.WithVersion("1-0-1");

            trainingNetworkMonitoringEventData = new TrainingNetworkMonitoringEventData();
        }

        public ITrainingNetworkMonitoringDataEventCollector WithActivityId(string activityId)
        {
            eventDataCollector.WithParameterValue("activity_id", activityId);
            trainingNetworkMonitoringEventData.ActivityId = activityId;

            // The activity id doubles as the event's unique id, so two events for the same
            // activity carry the same unique id.
            eventDataCollector.WithUniqueId(activityId);
            return this;
        }

        public ITrainingNetworkMonitoringDataEventCollector WithMpSuccessConnectionCount(int count)
        {
            eventDataCollector.WithParameterValue("mp_success_count", count);
            trainingNetworkMonitoringEventData.MpSuccessConnectionCount = count;
            return this;
        }

        public ITrainingNetworkMonitoringDataEventCollector WithMpFailedConnectionCount(int count)
        {
            eventDataCollector.WithParameterValue("mp_failed_count", count);
            trainingNetworkMonitoringEventData.MpFailedConnectionCount = count;
            return this;
        }

        public ITrainingNetworkMonitoringDataEventCollector WithMpOfflineTime(double time)
        {
            eventDataCollector.WithParameterValue("mp_offline_time_second", time);
            trainingNetworkMonitoringEventData.MpOfflineTime = time;
            return this;
        }

        public ITrainingNetworkMonitoringDataEventCollector WithMpMaxLatency(int latency)
        {
            eventDataCollector.WithParameterValue("mp_latency_max", latency);
            trainingNetworkMonitoringEventData.MpMaxLatency = latency;
            return this;
        }

        public ITrainingNetworkMonitoringDataEventCollector WithMpAvgLatency(double latency)
        {
            eventDataCollector.WithParameterValue("mp_latency_avg", latency);
            trainingNetworkMonitoringEventData.MpAvgLatency = latency;
            return this;
        }

        public ITrainingNetworkMonitoringDataEventCollector WithDisconnectReason(string reason)
        {
            eventDataCollector.WithParameterValue("mp_disconnect_reasons", reason);
            trainingNetworkMonitoringEventData.DisconnectReasons = reason;
            return this;
        }

        public ITrainingNetworkMonitoringDataEventCollector WithDisconnectNetCount(int count)
        {
            eventDataCollector.WithParameterValue("network_disconnect_count", count);
            trainingNetworkMonitoringEventData.DisconnectNetCount = count;
            return this;
        }

        public ITrainingNetworkMonitoringDataEventCollector WithNetworkOfflineTime(double time)
        {
            eventDataCollector.WithParameterValue("network_offline_time_second", time);
            trainingNetworkMonitoringEventData.NetworkOfflineTime = time;
            return this;
        }

        public async Task SendAsync()
        {
            try
            {
                // Sends only when some parameter was set and activity_id has a value. A collector
                // given counts but no activity id sends nothing and logs nothing.
                if (eventDataCollector.HasParams && eventDataCollector.ContainsAndHasValue("activity_id"))
                {
                    await eventDataCollector.SendAsync();
                    // The log line follows the await, so figures are logged only after the send
                    // completed without throwing.
                    Log.Info("Performance | Training Network Monitoring: {@TrainingNetworkMonitoringEventData}", trainingNetworkMonitoringEventData);
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Data for training network monitoring event cannot be collected and send.");
            }
        }
    }
}
