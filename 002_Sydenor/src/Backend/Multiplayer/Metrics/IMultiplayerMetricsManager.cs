/*
 * Creates runtime data metrics and takes runtime data polls along with the current net rider
 * count.
 */
using Sydenor.Backend.Multiplayer.Model;

namespace Sydenor.Backend.Multiplayer.Metrics
{
    public interface IMultiplayerMetricsManager
    {
        IRuntimeDataMetrics CreateRuntimeDataStatistics();
        void PollRuntimeData(int netRidersCount);
    }
}
