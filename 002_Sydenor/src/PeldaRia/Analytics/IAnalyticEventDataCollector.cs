/*
 * Extends the event builder with clear-after-send, a unique id and async sending.
 * WithClearAfterSent returns only the base builder type.
 */
using System.Threading.Tasks;
using PeldaRia.Analytics.Model;

namespace PeldaRia.Analytics
{
    public interface IAnalyticEventDataCollector : IAnalyticEventBuilder
    {
        IAnalyticEventBuilder WithClearAfterSent(bool clear);
        IAnalyticEventDataCollector WithUniqueId(string uniqueId);
        Task SendAsync();
    }
}
