using System;
using System.Threading.Tasks;

namespace PeldaRia.Analytics
{
    /// <summary>
    /// Should coordinate event data collection and sending with selected logger
    /// </summary>
    public interface IAnalyticEventManager
    {
        /// <summary>
        /// Regular event for event name
        /// </summary>
        IAnalyticEventDataCollector CreateEventDataCollector(string eventName);

        /// <summary>
        /// Delayed event wit name and date to be dent, cannot be after app restart
        /// </summary>
        IAnalyticEventDataCollector CreateEventDataCollector(string eventName, TimeSpan delay);

        /// <summary>
        /// Event grouping events to it, but apped as one event, mainly for delayed events...
        /// </summary>
        IGroupAnalyticEventsDataCollector CreateEventGroupDataCollector();
        /// <summary>
        /// Creates the event for app start.
        /// </summary>
        IAnalyticEventDataCollector CreateAppStartEvent();
        Task SendAbTestingAnalyticsAsync(string testName, string group, string action);
        /// <summary>
        /// Typed collector, initialized with its underlying data collector.
        /// </summary>
        T CreateEventDataCollector<T>() where T : IGenericAnalyticsEventDataCollector;
        T CreateContextDataCollector<T>() where T : IGenericAnalyticsContextDataCollector;
        T CreateDelayedEventDataCollector<T>(string name, TimeSpan delay) where T : IGenericAnalyticsEventDataCollector;
        /// <summary>
        /// Registers a failure context for the named event, with the reason as error_reason.
        /// </summary>
        void RegisterEventFailedContext(string forEvent, string reason);
    }
}
