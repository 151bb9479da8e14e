/*
 * Sends each analytic event, or batch of events, to every inner publisher at the same time and
 * reports success only when every one of them returns true. An empty set of inner publishers
 * counts as success. Dispose walks the inner publishers in order, and any exception ends the loop
 * and is logged as a warning instead of being thrown.
 */
using NLog;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Model;
using PeldaRia.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public class AggregatedAnalyticEventsPublisher : IAnalyticEventPublisher
    {
        /// <summary>
        /// Enumerated again by every publish and by Dispose, so a lazy sequence runs its query each
        /// time.
        /// </summary>
        private readonly IEnumerable<IAnalyticEventPublisher> innerPublisher;

        public AggregatedAnalyticEventsPublisher(IEnumerable<IAnalyticEventPublisher> innerPublisher)
        {
            this.innerPublisher = innerPublisher;
        }

        public async Task<bool> PublishAsync(AnalyticEvent ae)
        {
            return await WhenAllAsync(this.innerPublisher.Select(p => p.PublishAsync(ae)));
        }

        public async Task<bool> PublishAllAsync(IEnumerable<AnalyticEvent> events)
        {
            return await WhenAllAsync(this.innerPublisher.Select(p => p.PublishAllAsync(events)));
        }

        private static async Task<bool> WhenAllAsync(IEnumerable<Task<bool>> sendTasks)
        {
            // If any send task faults, the await rethrows and no bool is returned; results [true,
            // false] give false.
            return (await Task.WhenAll(sendTasks)).All(i => i);
        }

        public void Dispose()
        {
            try
            {
                foreach (var p in  this.innerPublisher)
                {
                    p.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, "Analytic event publisher dispose error");
            }
        }

		#region Logger

		private static readonly ILogger Log = SydenorLogger.GetLogger();

		#endregion Logger
	}
}
