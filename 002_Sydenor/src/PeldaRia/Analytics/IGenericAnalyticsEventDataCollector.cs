/*
 * Typed event wrapper with an EventName. Init hands it a collector, exposed as DataCollector.
 */
using System.Threading.Tasks;

namespace PeldaRia.Analytics
{
    public interface IGenericAnalyticsEventDataCollector
    {
        string EventName { get; }

        void Init(IAnalyticEventDataCollector eventDataCollector);

        IAnalyticEventDataCollector DataCollector { get; }

        Task SendAsync();
    }
}
