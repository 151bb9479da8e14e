/*
 * Null-object metrics for multiplayer: the manager hands out one shared do-nothing runtime-data
 * metrics instance and ignores polling, so callers can use metrics without checking for null.
 */
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Multiplayer.Metrics.Dummy
{
    public class DummyMultiplayerMetricsManager : IMultiplayerMetricsManager
    {
        private static readonly DummyRuntimeDataMetrics DummyRuntimeDataMetrics = new DummyRuntimeDataMetrics();
        
        public IRuntimeDataMetrics CreateRuntimeDataStatistics()
        {
            return DummyRuntimeDataMetrics;
        }

        public void PollRuntimeData(int netRidersCount)
        {
        }
    }

    public class DummyRuntimeDataMetrics : IRuntimeDataMetrics
    {
        public void RiderUpdated(NetRider rider)
        {
        }
    }
}
