/*
 * Fluent builder for a ride's network figures. Each With method sets one figure and returns a
 * collector so the calls chain, and SendAsync ends the chain by sending the event.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.AnalyticsNew.Training
{
    /// <summary>
    /// Gathers a ride's network figures (multiplayer connections, latency, time offline) and
    /// sends them as one analytics event.
    /// </summary>
    public interface ITrainingNetworkMonitoringDataEventCollector
    {
        ITrainingNetworkMonitoringDataEventCollector WithActivityId(string activityId);
        ITrainingNetworkMonitoringDataEventCollector WithMpSuccessConnectionCount(int count);
        ITrainingNetworkMonitoringDataEventCollector WithMpFailedConnectionCount(int count);
        /// <summary>
        /// Offline times and the average latency are doubles, while the maximum latency and the
        /// counts are whole numbers.
        /// </summary>
        ITrainingNetworkMonitoringDataEventCollector WithMpOfflineTime(double time);
        ITrainingNetworkMonitoringDataEventCollector WithMpMaxLatency(int latency);
        ITrainingNetworkMonitoringDataEventCollector WithMpAvgLatency(double latency);
        ITrainingNetworkMonitoringDataEventCollector WithDisconnectReason(string reason);
        ITrainingNetworkMonitoringDataEventCollector WithDisconnectNetCount(int count);
        ITrainingNetworkMonitoringDataEventCollector WithNetworkOfflineTime(double time);
        /// <summary>
        /// Returns a Task, so the caller can await the send after the chain of With calls.
        /// </summary>
        Task SendAsync();
    }
}
