/*
 * Fluent builder for a panorama-used analytics event: each with method returns the collector for
 * chaining, and SendAsync sends the collected values.
 */
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.UI.Sys.RemoteAnalytics
{
    public interface IPanoramaUsedEventDataCollector
    {
        IPanoramaUsedEventDataCollector withRouteId(int routeId);
        IPanoramaUsedEventDataCollector withAllowPanorama(bool allowPanorama);
        IPanoramaUsedEventDataCollector withMode(AnalyticPanoramaModeType mode);
        Task SendAsync();
    }
}
