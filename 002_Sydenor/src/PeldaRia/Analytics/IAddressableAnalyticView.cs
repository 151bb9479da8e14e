/*
 * Marks a view that exposes analytics data; IUiAnalyticsManager.SendView requires it.
 */
namespace PeldaRia.Analytics
{
    public interface IAddressableAnalyticView
    {
        IAddressableViewAnalyticsData AnalyticPath { get; }
    }
}
