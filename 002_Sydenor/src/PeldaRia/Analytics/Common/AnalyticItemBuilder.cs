/*
 * Shared fluent builder for analytics items, plus the event collector, the bases for typed
 * collectors and a view-analytics record. Values go into a dictionary keyed by name. Build takes
 * an item from the pool or makes a new one, and Fill copies name, version and parameters into it,
 * calling any stored function at that moment. The event collector builds, publishes, then always
 * returns the item to the pool and by default clears its parameters, so one collector can be
 * reused for the next send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics.Common
{
    /// <summary>
    /// Collects the named values of an analytics item. A function value is read when the item is built.
    /// </summary>
    public abstract class AnalyticItemBuilder<T> : IAnalyticItemBuilder<T> where T : class, IAnalyticItem
    {
        /// <summary>
        /// Setting the same name twice keeps the last value, and a key with a null value still
        /// counts as present.
        /// </summary>
        protected readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        protected string name;
        protected string version;

        public IAnalyticItemBuilder<T> WithParameterValue(string pName, string value) => Set(pName, value);

        public IAnalyticItemBuilder<T> WithParameterValue(string pName, double? value) => Set(pName, value);

        public IAnalyticItemBuilder<T> WithParameterValue(string pName, int? value) => Set(pName, value);

        public IAnalyticItemBuilder<T> WithParameterValue(string pName, bool? value) => Set(pName, value);

        /// <summary>
        /// A Guid is stored in its default string form, or as null when absent.
        /// </summary>
        public IAnalyticItemBuilder<T> WithParameterValue(string pName, Guid? value) => Set(pName, value?.ToString());

        /// <summary>
        /// The sequence is copied to a list at this point, so later changes to the source, or a
        /// lazy query, don't change what gets sent.
        /// </summary>
        public IAnalyticItemBuilder<T> WithParameterValue<TValue>(string pName, IEnumerable<TValue> value) => Set(pName, value?.ToList());

        public IAnalyticItemBuilder<T> WithEmptyParameter(string pName) => Set(pName, string.Empty);

        /// <summary>
        /// WithEmptyParameter stores an empty string, while this stores null under the key.
        /// ContainParams sees the key, but ContainsAndHasValue reports false.
        /// </summary>
        public IAnalyticItemBuilder<T> WithNullParameter(string pName) => Set(pName, null);

        public IAnalyticItemBuilder<T> WithFuncParameter(string pName, Func<object> fnc) => Set(pName, fnc);

        public IAnalyticItemBuilder<T> WithVersion(string value)
        {
            version = value;
            return this;
        }

        public IAnalyticItemBuilder<T> WithEventName(string eventName)
        {
            name = eventName;
            return this;
        }

        public int ParamsCount => parameters.Count;

        public bool HasParams => parameters.Count > 0;

        /// <summary>
        /// Returns true when no names are passed, since All over an empty list is true.
        /// </summary>
        public bool ContainParams(params string[] paramNames) => paramNames.All(parameters.ContainsKey);

        public bool ContainsAndHasValue(string paramName) => parameters.TryGetValue(paramName, out var value) && value != null;

        public abstract T Build();

        /// <summary>
        /// Only parameters are cleared; name and version stay, so a reused collector keeps its
        /// event name.
        /// </summary>
        public virtual void Clear() => parameters.Clear();

        protected void Fill(T item)
        {
            item.Name = name;
            item.Version = version;
            // A pooled item can still hold values from an earlier use, so its dictionary is
            // emptied before copying.
            item.Parameters.Clear();
            foreach (var pair in parameters)
            {
                // Deferred values are evaluated here, once per build, and a function that throws
                // aborts the build.
                item.Parameters[pair.Key] = pair.Value is Func<object> function ? function() : pair.Value;
            }
        }

        protected IAnalyticItemBuilder<T> Set(string pName, object value)
        {
            parameters[pName] = value;
            return this;
        }
    }

    /// <summary>
    /// Builds an event from the pool and hands it to the publisher.
    /// </summary>
    public class BasicAnalyticEventDataCollector : AnalyticItemBuilder<AnalyticEvent>, IAnalyticEventDataCollector
    {
        private readonly IAnalyticEventPool eventPool;
        private readonly IAnalyticEventPublisher publisher;
        private bool clearAfterSent = true;
        private string uniqueId;

        public BasicAnalyticEventDataCollector(IAnalyticEventPool eventPool, IAnalyticEventPublisher publisher)
        {
            this.eventPool = eventPool;
            this.publisher = publisher;
        }

        public IAnalyticEventBuilder WithClearAfterSent(bool clear)
        {
            clearAfterSent = clear;
            return this;
        }

        public IAnalyticEventDataCollector WithUniqueId(string id)
        {
            uniqueId = id;
            return this;
        }

        public override AnalyticEvent Build()
        {
            // A null pool, or a pool that returns null, falls back to a new event. Fill never
            // touches UniqueId, so it is set here and can be null.
            var analyticEvent = eventPool?.Get(name) ?? new AnalyticEvent();
            Fill(analyticEvent);
            analyticEvent.UniqueId = uniqueId;
            return analyticEvent;
        }

        public virtual async System.Threading.Tasks.Task SendAsync()
        {
            var analyticEvent = Build();
            // The finally block returns the event to the pool and clears the collector even when
            // publishing throws, and the exception still reaches the caller.
            try
            {
                await publisher.PublishAsync(analyticEvent);
            }
            finally
            {
                eventPool?.Return(analyticEvent);
                if (clearAfterSent)
                {
                    Clear();
                }
            }
        }
    }

    /// <summary>
    /// Base of the typed event collectors: Init hands them the collector their With methods fill.
    /// </summary>
    public abstract class BaseGenericAnalyticsEventDataCollector : IGenericAnalyticsEventDataCollector
    {
        public abstract string EventName { get; }

        public IAnalyticEventDataCollector DataCollector { get; private set; }

        /// <summary>
        /// Init must run before SendAsync, because SendAsync uses DataCollector; the manager's
        /// factories call Init right after creating the instance.
        /// </summary>
        public virtual void Init(IAnalyticEventDataCollector eventDataCollector) => DataCollector = eventDataCollector;

        public virtual System.Threading.Tasks.Task SendAsync() => DataCollector.SendAsync();
    }

    /// <summary>
    /// Base of the typed context collectors: Init hands them the collector their With methods fill.
    /// </summary>
    public abstract class BaseGenericAnalyticsContextDataCollector : IGenericAnalyticsContextDataCollector
    {
        public abstract string ContextName { get; }

        public IAnalyticContextDataCollector DataCollector { get; private set; }

        public virtual void Init(IAnalyticContextDataCollector contextDataCollector) => DataCollector = contextDataCollector;

        public virtual void Register() => DataCollector.Register();
    }

    public class BasicAddressableViewAnalyticsData : IAddressableViewAnalyticsData
    {
        public BasicAddressableViewAnalyticsData(string analyticPath, AnalyticsComponentType analyticViewType)
        {
            AnalyticPath = analyticPath;
            AnalyticViewType = analyticViewType;
        }

        /// <summary>
        /// Every instance gets a new id, so two records with the same path and type still differ.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();

        public string AnalyticPath { get; }

        public AnalyticsComponentType AnalyticViewType { get; }
    }
}
