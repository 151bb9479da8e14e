/*
 * Names the builder of analytic events: an item builder that produces AnalyticEvent.
 */
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics
{
    public interface IAnalyticEventBuilder : IAnalyticItemBuilder<AnalyticEvent>
    {
    }
}
