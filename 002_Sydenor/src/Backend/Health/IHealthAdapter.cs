/*
 * Bridge to a platform health store: reports whether it is available and enabled by the user, and
 * saves an activity span, returning whether the save succeeded.
 */
using System;
using System.Threading.Tasks;

namespace Sydenor.Backend.Health
{
    public interface IHealthAdapter
    {
        public Task<bool> SaveHealthActivityAsync(DateTime startTime, DateTime endTime, double energyBurned = 0, double distanceInMeters = 0);
        public Task<bool> IsHealthIntegrationEnabledByUserAsync();

        public bool IsHealthIntegrationAvailable { get; }
    }
}
