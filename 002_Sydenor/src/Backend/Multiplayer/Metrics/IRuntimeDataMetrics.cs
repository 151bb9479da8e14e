/*
 * Receives each NetRider passed to RiderUpdated for runtime data metrics.
 */
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Multiplayer.Metrics
{
    public interface IRuntimeDataMetrics
    {
        void RiderUpdated(NetRider rider);
    }
}
