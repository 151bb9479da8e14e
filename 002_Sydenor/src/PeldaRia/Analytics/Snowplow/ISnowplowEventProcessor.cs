/*
 * Converts an AnalyticEvent into a Snowplow IEvent.
 */
using PeldaRia.Analytics.Model;
using SnowplowTracker.Events;

namespace PeldaRia.Analytics.Snowplow
{
    public interface ISnowplowEventProcessor
    {
        IEvent Process(AnalyticEvent ae);
    }
}
