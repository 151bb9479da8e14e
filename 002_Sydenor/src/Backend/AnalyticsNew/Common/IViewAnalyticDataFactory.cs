/*
 * Builds the analytics data of a screen from that screen's address.
 */
using Sydenor.Backend.ContentProvider;
using PeldaRia.Analytics;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public interface IViewAnalyticDataFactory
    {
        IAddressableViewAnalyticsData ScreenAnalyticsData(IScreenAddress address);
    }
}
