/*
 * Context collector that, like the event collector, fills a pooled item. It also keeps the set of
 * event names the context applies to, and it registers the item instead of publishing it. DateTime
 * values are stored as UTC strings in round-trip format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics.Common
{
    /// <summary>
    /// Builds a context from the pool; Register hands it to the registration, which sends it with later events (all
    /// of them, or those named with WithApplyFor).
    /// </summary>
    public class BasicAnalyticContextDataCollector : AnalyticItemBuilder<AnalyticContext>, IAnalyticContextDataCollector
    {
        private readonly IAnalyticContextPool contextPool;
        private readonly IAnalyticDataRegistration registration;
        private readonly HashSet<string> applyFor = new HashSet<string>();

        public BasicAnalyticContextDataCollector(IAnalyticContextPool contextPool, IAnalyticDataRegistration registration)
        {
            this.contextPool = contextPool;
            this.registration = registration;
        }

        public IAnalyticContextBuilder WithParameterValue(string paramName, DateTime dt)
        {
            // The invariant culture keeps the string identical whatever the device locale.
            Set(paramName, dt.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture));
            return this;
        }

        public IAnalyticContextBuilder WithApplyFor(string eventName)
        {
            applyFor.Add(eventName);
            return this;
        }

        public override AnalyticContext Build()
        {
            var context = contextPool?.Get(name) ?? new AnalyticContext();
            Fill(context);
            // Targets left on a pooled context are dropped, and duplicate names added through
            // WithApplyFor collapse in the set.
            context.ApplyFor.Clear();
            context.ApplyFor.UnionWith(applyFor);
            return context;
        }

        public override void Clear()
        {
            base.Clear();
            applyFor.Clear();
        }

        /// <summary>
        /// Each call builds a fresh item from the current values. Nothing is cleared afterwards, so
        /// a second call registers the same values again.
        /// </summary>
        public void Register() => registration.RegisterContext(Build());
    }
}
