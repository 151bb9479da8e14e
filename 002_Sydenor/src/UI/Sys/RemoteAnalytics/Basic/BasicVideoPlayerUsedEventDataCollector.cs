/*
 * Builds and sends the "videoplayer_used" analytics event at version "1-1-1". Each With method
 * writes one parameter to the event collector and mirrors the value into a private struct, which
 * is only logged after a send. SendAsync requires route id and player type. Quality, selected
 * option and the download flag are optional and go out only if they were set.
 */
using System.Threading.Tasks;
using PeldaRia.Analytics;
using System;
using NLog;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.Settings;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Sys.Video;
using PeldaRia.Logging;

namespace Sydenor.UI.Sys.RemoteAnalytics.Basic
{
    public class BasicVideoPlayerUsedEventDataCollector : IVideoPlayerUsedEventDataCollector
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private readonly IAnalyticEventDataCollector analyticEventDataCollector;
        private VideoPlayerUsedEventData videoPlayerUsedEventData;

        /// <summary>
        /// The version is stamped once here, so every event from this instance carries it. A null
        /// manager, or a null collector returned by it, throws ArgumentNullException.
        /// </summary>
        public BasicVideoPlayerUsedEventDataCollector(IAnalyticEventManager analyticEventManager)
        {
            var analyticEventDataCollector = analyticEventManager
                ?.CreateEventDataCollector("videoplayer_used");
            if (analyticEventDataCollector == null)
                throw new ArgumentNullException(nameof(analyticEventManager));
            this.analyticEventDataCollector = analyticEventDataCollector;
            this.analyticEventDataCollector.WithVersion("1-1-1");
            videoPlayerUsedEventData = new VideoPlayerUsedEventData();
        }

        public IVideoPlayerUsedEventDataCollector WithRoutId(int routeId)
        {
            analyticEventDataCollector.WithParameterValue("videoplayer_used_route_id", routeId);
            videoPlayerUsedEventData.RouteId = routeId;
            return this;
        }

        public IVideoPlayerUsedEventDataCollector WithVideoQuality(int quality)
        {
            analyticEventDataCollector.WithParameterValue("videoplayer_used_quality", quality);
            videoPlayerUsedEventData.Quality = quality;
            return this;
        }

        public IVideoPlayerUsedEventDataCollector WithPlayerPreferences(VideoPlayerPreference pref)
        {
            // Named options map to fixed words such as "high_quality"; any other value goes out as
            // its lower-cased enum name.
            analyticEventDataCollector.WithParameterValue("videoplayer_used_selected_option", pref.ToAnalyticValue());
            videoPlayerUsedEventData.SelectedOption = pref.ToAnalyticValue();
            return this;
        }

        public IVideoPlayerUsedEventDataCollector WithVideoPlayerType(VideoPlayerType type)
        {
            // The three known player types are sent by name; any other value falls back to its
            // enum name unchanged.
            analyticEventDataCollector.WithParameterValue("videoplayer_used_type", type.ToAnalyticValue());
            videoPlayerUsedEventData.Type = type.ToAnalyticValue();
            return this;
        }

        public IVideoPlayerUsedEventDataCollector WithDownloadedVideo(bool wasDownloaded)
        {
            analyticEventDataCollector.WithParameterValue("videoplayer_used_downloaded", wasDownloaded);
            videoPlayerUsedEventData.WasDownloaded = wasDownloaded;
            return this;
        }

        /// <summary>
        /// Without route id and type the task completes with nothing sent or logged, so a partly
        /// filled collector is dropped silently.
        /// </summary>
        public async Task SendAsync()
        {
            if (analyticEventDataCollector.HasParams
                && analyticEventDataCollector.ContainsAndHasValue("videoplayer_used_route_id")
                && analyticEventDataCollector.ContainsAndHasValue("videoplayer_used_type")
            )
            {
                await analyticEventDataCollector.SendAsync();
                Log.Info("Performance | Video Player : {@VideoPlayerUsedEventData}",
                    videoPlayerUsedEventData);
            }
        }

        /// <summary>
        /// The field holding this struct is mutable, so property writes in the With methods change
        /// the stored copy; its only use is the structured log message.
        /// </summary>
        private struct VideoPlayerUsedEventData
        {
            public int RouteId { get; set; }
            public int Quality { get; set; }
            public string SelectedOption { get; set; }
            public string Type { get; set; }
            public bool WasDownloaded { get; set; }
        }
    }
}
