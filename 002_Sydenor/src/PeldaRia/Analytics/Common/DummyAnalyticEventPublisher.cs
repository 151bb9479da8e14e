/*
 * Publisher that sends nothing. Each event passed in is returned to the event pool, and the call
 * reports success with an already completed task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics.Common
{
    public class DummyAnalyticEventPublisher : IAnalyticEventPublisher
    {
        private readonly IAnalyticEventPool eventPool;

        public DummyAnalyticEventPublisher(IAnalyticEventPool eventPool)
        {
            this.eventPool = eventPool;
        }

        public void Dispose()
        {
            //do nothing
        }

        public Task<bool> PublishAsync(AnalyticEvent ae)
        {
            eventPool.Return(ae);

            return Task.FromResult(true);
        }

        /// <summary>
        /// Returns every event in the sequence to the pool before reporting true. An empty sequence
        /// just reports true.
        /// </summary>
        public Task<bool> PublishAllAsync(IEnumerable<AnalyticEvent> events)
        {
            foreach (var analyticEvent in events)
            {
                eventPool.Return(analyticEvent);                
            }

            return Task.FromResult(true);
        }
    }
}
