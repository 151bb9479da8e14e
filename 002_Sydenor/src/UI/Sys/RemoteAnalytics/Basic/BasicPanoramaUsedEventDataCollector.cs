/*
 * Builds and sends the "panorama_used_event" analytics event. Each with method writes one
 * parameter to the event collector and copies the same value into a private struct, whose only use
 * is the log line after a send. SendAsync sends only when route id and mode are set; the panorama
 * setting is optional.
 */
using System.Threading.Tasks;
using PeldaRia.Analytics;
using System;

using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Model;
using NLog;
using PeldaRia.Logging;

namespace Sydenor.UI.Sys.RemoteAnalytics.Basic
{
    public class BasicPanoramaUsedEventDataCollector : IPanoramaUsedEventDataCollector
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IAnalyticEventDataCollector analyticEventDataCollector;
        private PanoramaUsedEventData panoramaUsedEventData;

        /// <summary>
        /// A null manager and a manager that returns no collector both end in
        /// ArgumentNullException.
        /// </summary>
        public BasicPanoramaUsedEventDataCollector(IAnalyticEventManager analyticEventManager)
        {
            var analyticEventDataCollector = analyticEventManager
                ?.CreateEventDataCollector("panorama_used_event");
            if (analyticEventDataCollector == null)
                throw new ArgumentNullException(nameof(analyticEventManager));
            this.analyticEventDataCollector = analyticEventDataCollector;
            panoramaUsedEventData = new PanoramaUsedEventData();
        }

        public IPanoramaUsedEventDataCollector withRouteId(int routeId)
        {
            analyticEventDataCollector.WithParameterValue("panorama_used_route_id", routeId);
            panoramaUsedEventData.RouteId = routeId;
            return this;
        }

        public IPanoramaUsedEventDataCollector withAllowPanorama(bool allowPanorama)
        {
            analyticEventDataCollector.WithParameterValue("panorama_used_setting", allowPanorama);
            panoramaUsedEventData.AllowPanorama = allowPanorama;
            return this;
        }

        public IPanoramaUsedEventDataCollector withMode(AnalyticPanoramaModeType mode)
        {
            // Mode is sent as its lower-cased enum name through ToAnalyticValue.
            analyticEventDataCollector.WithParameterValue("panorama_used_mode", mode.ToAnalyticValue());
            panoramaUsedEventData.Mode = mode.ToAnalyticValue();
            return this;
        }

        /// <summary>
        /// If route id or mode is missing, the task completes without sending or logging; the log
        /// line runs only after the send has finished without throwing.
        /// </summary>
        public async Task SendAsync()
        {
            if (analyticEventDataCollector.HasParams &&
                analyticEventDataCollector.ContainsAndHasValue("panorama_used_route_id") &&
                analyticEventDataCollector.ContainsAndHasValue("panorama_used_mode"))
            {
                await analyticEventDataCollector.SendAsync();
                Log.Info("Performance | Panorama : {@PanoramaUsedEventData}",
                    panoramaUsedEventData);
            }
        }

        /// <summary>
        /// The field holding this struct is not readonly, so the with methods update the stored
        /// struct in place rather than a temporary copy.
        /// </summary>
        private struct PanoramaUsedEventData
        {
            public int RouteId { get; set; }
            public bool AllowPanorama { get; set; }
            public string Mode { get; set; }
        }
    }
}
