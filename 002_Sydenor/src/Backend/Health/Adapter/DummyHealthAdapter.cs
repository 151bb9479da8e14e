/*
 * A no-op health adapter that reports the health integration as unavailable and disabled by the
 * user, while save calls report success without storing anything. Because
 * IsHealthIntegrationAvailable is false, HealthActivityManager returns before it calls either
 * async method.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Sydenor.Backend.Health.Adapter
{
    [UsedImplicitly]
    public class DummyHealthAdapter : IHealthAdapter
    {
        public Task<bool> SaveHealthActivityAsync(DateTime startTime, DateTime endTime, double energyBurned = 0, double distanceInMeters = 0)
        {
            return Task.FromResult(true);
        }

        public Task<bool> IsHealthIntegrationEnabledByUserAsync()
        {
            return Task.FromResult(false);
        }

        public bool IsHealthIntegrationAvailable => false;
    }
}
