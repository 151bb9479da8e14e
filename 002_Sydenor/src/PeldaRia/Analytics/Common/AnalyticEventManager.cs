/*
 * Factory for analytics collectors. Plain and delayed event collectors share one publisher, typed
 * collectors are created by reflection and handed an inner collector, and context collectors
 * register their result instead of publishing it. The publisher is looked up in the IoC container
 * on first use and cached; when none is registered, a dummy publisher over the event pool is
 * created and cached instead. Every call returns a new collector, so no collector is shared
 * between callers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;

namespace PeldaRia.Analytics.Common
{
    /// <summary>
    /// Makes the event and context collectors. Events go to the registered publisher (none registered: the dummy
    /// one, which drops them); contexts go to the registration.
    /// </summary>
    public class AnalyticEventManager : IAnalyticEventManager
    {
        private readonly IAnalyticEventPool eventPool;
        private readonly IAnalyticContextPool contextPool;
        private readonly IAnalyticDataRegistration registration;
        private IAnalyticEventPublisher publisher;

        public AnalyticEventManager(IAnalyticEventPool eventPool, IAnalyticContextPool contextPool, IAnalyticDataRegistration registration)
        {
            this.eventPool = eventPool;
            this.contextPool = contextPool;
            this.registration = registration;
        }

        /// <summary>
        /// Lookup happens on first use, not in the constructor, so a publisher registered before
        /// that first use is found. The first instance returned wins, and once the field is set,
        /// later registrations are never seen.
        /// </summary>
        private IAnalyticEventPublisher Publisher =>
            publisher ??= IoC.GetAllInstances(typeof(IAnalyticEventPublisher)).OfType<IAnalyticEventPublisher>().FirstOrDefault()
                          ?? new DummyAnalyticEventPublisher(eventPool);

        public IAnalyticEventDataCollector CreateEventDataCollector(string eventName)
        {
            var collector = new BasicAnalyticEventDataCollector(eventPool, Publisher);
            // Only the name is set here; nothing is published until the caller runs SendAsync.
            collector.WithEventName(eventName);
            return collector;
        }

        public IAnalyticEventDataCollector CreateEventDataCollector(string eventName, TimeSpan delay)
        {
            var collector = new DelayedAnalyticEventDataCollector(eventPool, Publisher, delay);
            collector.WithEventName(eventName);
            return collector;
        }

        public IGroupAnalyticEventsDataCollector CreateEventGroupDataCollector() => new BasicGroupAnalyticEventsDataCollector(this, Publisher);

        public IAnalyticEventDataCollector CreateAppStartEvent() => CreateEventDataCollector(BaseAnalyticsConstants.BaseSnowplowEvents.AppStarted);

        public Task SendAbTestingAnalyticsAsync(string testName, string group, string action)
        {
            // Sends one event carrying the three A/B parameters. The returned task finishes when
            // publishing does, after which the collector clears its parameters.
            var collector = CreateEventDataCollector(BaseAnalyticsConstants.BaseSnowplowEvents.AbTesting);
            collector.WithParameterValue(BaseAnalyticsConstants.AbTestingEventParam.AbTestName, testName)
                .WithParameterValue(BaseAnalyticsConstants.AbTestingEventParam.AbTestGroup, group)
                .WithParameterValue(BaseAnalyticsConstants.AbTestingEventParam.AbTestAction, action);
            return collector.SendAsync();
        }

        public T CreateEventDataCollector<T>() where T : IGenericAnalyticsEventDataCollector
        {
            // T needs a public parameterless constructor for Activator.CreateInstance. Its
            // EventName is read from the new instance before Init runs, so it must not depend on
            // Init.
            var collector = Activator.CreateInstance<T>();
            collector.Init(CreateEventDataCollector(collector.EventName));
            return collector;
        }

        public T CreateContextDataCollector<T>() where T : IGenericAnalyticsContextDataCollector
        {
            var collector = Activator.CreateInstance<T>();
            var contextCollector = new BasicAnalyticContextDataCollector(contextPool, registration);
            contextCollector.WithEventName(collector.ContextName);
            collector.Init(contextCollector);
            return collector;
        }

        /// <summary>
        /// Unlike CreateEventDataCollector&lt;T&gt;, the event name comes from the argument rather
        /// than from T's EventName.
        /// </summary>
        public T CreateDelayedEventDataCollector<T>(string name, TimeSpan delay) where T : IGenericAnalyticsEventDataCollector
        {
            var collector = Activator.CreateInstance<T>();
            collector.Init(CreateEventDataCollector(name, delay));
            return collector;
        }

        /// <summary>
        /// The reason goes with the events of that name; a later reason for the same context replaces it.
        /// </summary>
        public void RegisterEventFailedContext(string forEvent, string reason)
        {
            // The context is registered right away and nothing is sent. It applies only to events
            // named forEvent.
            var contextCollector = new BasicAnalyticContextDataCollector(contextPool, registration);
            contextCollector.WithEventName(BaseAnalyticsConstants.BaseContext.EventFailedContext);
            contextCollector.WithParameterValue(BaseAnalyticsConstants.FailedContextParam.ErrorReason, reason);
            contextCollector.WithApplyFor(forEvent);
            contextCollector.Register();
        }
    }
}
