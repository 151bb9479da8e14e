/*
 * Groups named analytic event collectors created by the event manager and publishes all of their
 * built events in one batch. Callers register each collector with AddEvent, fill it through the
 * returned object or the indexer, then call SendAllAsync. Collectors stay registered after
 * sending.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics.Common
{
    public class BasicGroupAnalyticEventsDataCollector : IGroupAnalyticEventsDataCollector
    {
        private readonly Dictionary<string, IAnalyticEventDataCollector> eventCollectors;
        private readonly IAnalyticEventManager analyticEventManager;
        private readonly IAnalyticEventPublisher analyticEventPublisher;

        public BasicGroupAnalyticEventsDataCollector(IAnalyticEventManager analyticEventManager, IAnalyticEventPublisher analyticEventPublisher)
        {
            eventCollectors = new();
            this.analyticEventManager = analyticEventManager;
            this.analyticEventPublisher = analyticEventPublisher;
        }

        public IAnalyticEventDataCollector AddEvent(string name)
        {
            var item = analyticEventManager.CreateEventDataCollector(name);
            // Dictionary.Add throws on a duplicate name, so each name can be added once per group.
            eventCollectors.Add(name, item);

            return item;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name never passed to AddEvent.
        /// </summary>
        public IAnalyticEventDataCollector this[string name] => eventCollectors[name];


        public async Task SendAllAsync()
        {
            var events = eventCollectors.Select(c => c.Value.Build()).ToList();
            // With no registered collectors, the publisher is never called.
            if (events.Count > 0)
            {
                await analyticEventPublisher.PublishAllAsync(events);                               
            }
        }
    }
}
