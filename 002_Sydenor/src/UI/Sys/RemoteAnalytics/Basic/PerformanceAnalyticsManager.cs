/*
 * Reports a training session's video and activity performance to the analytics event manager and
 * logs a copy of each report at Info level. SendVideoPerformanceAnalyticsAsync first registers a
 * context collector with playback statistics for each matching player type, SXPlayer or AvrPlayer.
 * It then sends an activity video performance event built from the frame-rate monitor's result and
 * the player's name. SendActivityPerformanceEventAsync sends FPS duration bands, auto-quality
 * status and the monitor's lag count as a single event. In both methods, exceptions raised inside
 * the try block are logged as warnings and not rethrown.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Logging;
using PeldaRia.Video.SXPlayer;
using Sydenor.UI.Training.Monitoring;

namespace Sydenor.UI.Sys.RemoteAnalytics.Basic
{
    [UsedImplicitly]
    public class PerformanceAnalyticsManager : IPerformanceAnalyticsManager
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// One manager serves two purposes here: it creates the player context collectors that are
        /// registered, and the event collectors that are sent.
        /// </summary>
        private readonly IAnalyticEventManager analyticEventManager;

        public PerformanceAnalyticsManager(IAnalyticEventManager analyticEventManager)
        {
            this.analyticEventManager = analyticEventManager;
        }

        public async Task SendVideoPerformanceAnalyticsAsync(ITrainingFrameRateMonitoring frameRateMonitoring, IVideoPlayerAnalyticsData videoPlayer, Guid trainingSessionId)
        {
            // If the player wrapper or the monitor is missing, the whole report is skipped, and
            // nothing is logged.
            if (videoPlayer == null || frameRateMonitoring == null)
            {
                return;
            }

            try
            {
                // The two type checks are independent ifs, not else-if. A player that matches
                // neither type sends only the event below, with no context registered.
                // Registration always happens before that event is sent.
                if (videoPlayer.VideoPlayer is SXPlayer player)
                {
                    // The same statistics object is sent to the collector and destructured into
                    // the log. Each BufferingFrom1ToInf value goes to the collector's "1S"
                    // parameter.
                    SXPlayerPlaybackStats playbackStats = player.PlaybackStats;
                    analyticEventManager
                        .CreateContextDataCollector<SxVideoPlayerDataContextCollector>()
                        .WithSeekCount(playbackStats.SeekCount)
                        .WithBufferingCount(playbackStats.BufferingCount)
                        .WithBufferingTime(playbackStats.BufferingTotalTime)
                        .WithBuffering1SCount(playbackStats.BufferingFrom1ToInfCount)
                        .WithBuffering1STime(playbackStats.BufferingFrom1ToInfTotalTime)
                        .WithReadPacketTimeouts(playbackStats.ReadPacketTimeoutCount)
                        .Register();
                    Log.Info("Performance | Video | {@SxPlayerStats}", playbackStats);
                }
                // AvrPlayer statistics carry more counters than SXPlayer statistics: tracks,
                // packet and frame counts, playback times and quality-change failures. They all go
                // into a separate context collector.
                if (videoPlayer.VideoPlayer is AvrPlayer avrPlayer)
                {
                    var playbackStats = avrPlayer.PlaybackStats;

                    analyticEventManager
                        .CreateContextDataCollector<AvrVideoPlayerDataContextCollector>()
                        .WithTrackCount(playbackStats.TrackCount)
                        .WithPlaybackTime(playbackStats.PlaybackTime)
                        .WithSeekCount(playbackStats.SeekCount)
                        .WithBufferingCount(playbackStats.BufferingCount)
                        .WithBufferingTime(playbackStats.BufferingTotalTime)
                        .WithBuffering1SCount(playbackStats.BufferingFrom1ToInfCount)
                        .WithBuffering1STime(playbackStats.BufferingFrom1ToInfTotalTime)
                        .WithReadPacketTimeouts(playbackStats.ReadPacketTimeoutCount)
                        .WithLoadPacketCount(playbackStats.LoadPacketCount)
                        .WithDecodeFrameCount(playbackStats.DecodeFrameCount)
                        .WithRenderFrameCount(playbackStats.RenderFrameCount)
                        .WithPlaybackTimes(playbackStats.PlaybackTimes)
                        .WithTrackSwitchCount(playbackStats.TrackSwitchCount)
                        .WithIncreaseQualityPacketCountFailedCount(playbackStats.IncreaseQualityPacketCountFailedCount)
                        .WithIncreaseQualityPacketLoadingSpeedFailedCount(playbackStats.IncreaseQualityPacketLoadingSpeedFailedCount)
                        .WithChangeQualityReadFrameFailedCount(playbackStats.ChangeQualityReadFrameFailedCount)
                        .WithChangeQualitySendPacketFailedCount(playbackStats.ChangeQualitySendPacketFailedCount)
                        .WithChangeQualityReceiveFrameFailedCount(playbackStats.ChangeQualityReceiveFrameFailedCount)
                        .Register();
                    Log.Info("Performance | Video | {@AvrPlayerStats}", playbackStats);
                }
                // The monitor's result is read only after any player context has been registered.
                Sydenor.Backend.Training.Analytics.VideoPerformanceData data = frameRateMonitoring.GetResult();
                var videoPlayerName = videoPlayer.Name;
                await analyticEventManager
                    .CreateEventDataCollector<Sydenor.Backend.Training.Analytics.ActivityVideoPerformanceEventDataCollector>()
                    .WithTrainingSessionId(trainingSessionId)
                    .WithMonitoringData(data)
                    .WithVideoPlayerName(videoPlayerName)
                    .SendAsync();
                // The Info line is written only after SendAsync completes, so a failed send leaves
                // just the warning below.
                Log.Info("Performance | Video | {VideoPlayerName} | {@VideoPlayer}", videoPlayerName, data);
            }
            catch (Exception e)
            {
                // Catches failures from the stats reads, GetResult, the builders and the send.
                Log.Warn(e, "Video performance can not be send, because: {Cause}", e.Message);
            }
        }

        public async Task SendActivityPerformanceEventAsync(ITrainingFrameRateMonitoring trainingFrameRateMonitoring, IPerformanceAnalyticData analyticsData, Guid trainingSessionId)
        {
            try
            {
                // analyticsData is not null-checked. If it is null, the NullReferenceException is
                // thrown inside the try and ends up as the warning below.
                var fpsData = analyticsData.GetTrainingFpsData();
                var graphicQualityStatus = analyticsData.GetGraphicsQualityStatus();

                await analyticEventManager
                    .CreateEventDataCollector<Sydenor.Backend.Training.Analytics.ActivityPerformanceEventDataCollector>()
                    .WithFpsData(fpsData)
                    .WithTrainingSessionId(trainingSessionId)
                    .WithAutoQualityData(graphicQualityStatus)
                    .WithLagsCount(trainingFrameRateMonitoring.LagsCount)
                    .SendAsync();
                // The anonymous object flattens the FPS bands, quality data and lag count into one
                // destructured ({@...}) log entry. It is logged only after a successful send.
                Log.Info("Performance | Activity | {@ActivityPerformance}",
                    new
                    {
                        fpsData.From0To10Duration,
                        fpsData.From10To20Duration,
                        fpsData.From20To25Duration,
                        fpsData.From25To30Duration,
                        fpsData.From30ToInfDuration,
                        graphicQualityStatus.AutoQualityDurations,
                        graphicQualityStatus.AutoQualityChangeCount,
                        trainingFrameRateMonitoring.LagsCount
                    });
            }
            catch (Exception e)
            {
                Log.Warn(e, "activity performance can not be send, becouse: {Cause}", e.Message);
            }
        }
    }
}
