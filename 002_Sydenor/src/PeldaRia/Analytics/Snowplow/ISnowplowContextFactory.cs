/*
 * Registers contexts, unregisters them by name, and returns a list of Snowplow IContext for an
 * event name.
 */
using System.Collections.Generic;
using PeldaRia.Analytics.Model;
using SnowplowTracker.Payloads.Contexts;

namespace PeldaRia.Analytics.Snowplow
{
    public interface ISnowplowContextFactory
    {
        List<IContext> GetCustomContext(string eventName);
        void RegisterContext(AnalyticContext context);
        void UnregisterContext(string contextName);
    }
}
