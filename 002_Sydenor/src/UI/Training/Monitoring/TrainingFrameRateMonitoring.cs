/*
 * Measures how smoothly a training session renders and whether its video keeps pace with the
 * rider. The public CheckFrameRate runs per frame: it marks the video as loaded once a frame
 * texture exists and feeds frames to the lag measurer and, in debug or editor builds only, the FPS
 * measurer. A jump in the expected frame resets both instead. At most once per second it compares
 * the player's frame with the frame expected at the rider's lap distance and counts delays, delays
 * with a healthy cache, and freezes through state flags. GetResult gathers the counters.
 */
using System;
using System.Collections.Generic;
using NLog;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Logging.Metrics.Common;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Analytics;
using Sydenor.UI.Sys.Video;
using PeldaRia.Video.SXPlayer;

namespace Sydenor.UI.Training.Monitoring
{
    public class TrainingFrameRateMonitoring : ITrainingFrameRateMonitoring
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private readonly IClock clock;
        private readonly IBuildConfig buildConfig;
        /// <summary>
        /// Sampling period of the offset check; calls less than one second after the previous check
        /// are ignored.
        /// </summary>
        private readonly TimeSpan measureInterval = TimeSpan.FromSeconds(1);

        private FpsMeasurer fpsMeasurer;
        private LagMeasurer lagMeasurer;
        private TimeSpan start;
        private TimeSpan lastClock;

        private float lastExpectedVideoFrame;
        private float lastVideoFrame; // Actual frame
        /// <summary>
        /// Clock time at which the actual frame was last seen moving. It is kept unchanged while
        /// the frame stays the same, so the gap to now grows toward the five-second freeze
        /// threshold.
        /// </summary>
        private TimeSpan lastVideoFrameTime;
        private bool isInDelayedState;
        private bool isInDelayedStateWithCache;
        private bool isInFreezedState;
        private TimeSpan videoStarted = TimeSpan.Zero;
        private int videoDelayedCount;
        // Number of video waiting
        private int videoUniqueDelayedCount;
        private int videoDelayedWithCacheCount;
        private int videoUniqueDelayedWithCacheCount;
        private int videoUniqueFreezedCount;
        /// <summary>
        /// A change of more than 100 expected frames between checks is treated as a jump, such as a
        /// seek, rather than playback.
        /// </summary>
        internal const int VideoSkipGap = 100;
        /// <summary>
        /// Largest allowed distance between actual and expected frame before the video counts as
        /// delayed; 100 unless the configuration gives a nonzero value.
        /// </summary>
        internal readonly int VideoIgnoreFrameGap = VideoSkipGap;
        private bool videoFailedLoading = true;
        private VideoPlayerLogMetadata? videoPlayerMetadata;

        public List<FpsMeasurer.FpsInfo>? ContinuousMetrics => fpsMeasurer?.InfoList;

        /// <summary>
        /// Built anew on each read. FPS and memory fields are 0 without an FPS measurer, while the
        /// lag count comes from the lag measurer.
        /// </summary>
        public FpsMeasurer.FpsInfo OverallMetrics => new()
        {
            Fps = fpsMeasurer?.AvgFps ?? 0,
            MainThreadFps = fpsMeasurer?.AvgMainThreadFps ?? 0,
            RenderThreadFps = fpsMeasurer?.AvgRenderThreadFps ?? 0,
            GpuFps = fpsMeasurer?.AvgGpuFps ?? 0,
            Lags = lagMeasurer?.LagsCount ?? 0,
            GpuMemory = fpsMeasurer?.MaxGpuMemory ?? 0,
            TotalMemory = fpsMeasurer?.MaxTotalMemory ?? 0
        };

        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugLog.DebugVideoMonitoring;

        public TrainingFrameRateMonitoring(IClock clock, IBuildConfig buildConfig)
        {
            this.clock = clock ?? throw new ArgumentException("IClock is null in TrainingFrameRateMonitoring.");
            this.buildConfig = buildConfig ?? throw new ArgumentNullException(nameof(buildConfig));

            int videoIgnoreFrameGap = AppConfig.MonitoringVideoFramesIgnoreGap;
            if (videoIgnoreFrameGap != 0)
            {
                VideoIgnoreFrameGap = videoIgnoreFrameGap;
            }

            Init();
        }

        public bool VideoIsDownloaded { get; set; }

        private void Init()
        {
            start = clock.Now;
            lastClock = TimeSpan.Zero;

            if (buildConfig.IsDebug || buildConfig.IsEditor)
            {
                fpsMeasurer = new FpsMeasurer(10);
            }
            else
            {
                fpsMeasurer = null; // To destroy
            }
            lagMeasurer = new LagMeasurer(
                goodInterval: 20,
                goodReduction: 0.8,
                goodCut: 7,
                badCut: 9,
                badInterval: 10000,
                logAllLags: Debug
            );
            lastExpectedVideoFrame = 0;
            lastVideoFrame = 0;
            lastVideoFrameTime = TimeSpan.Zero;
            isInDelayedState = false;
            isInFreezedState = false;
            videoStarted = TimeSpan.Zero;
            videoDelayedCount = 0;
            videoUniqueDelayedCount = 0;
            videoUniqueFreezedCount = 0;
            videoFailedLoading = true;
            videoPlayerMetadata = null;
        }

        /// <summary>
        /// HwAccelerationDisabled is true only once Finish has stored metadata reporting no
        /// hardware acceleration; before Finish it is false.
        /// </summary>
        public VideoPerformanceData GetResult()
        {
            return new VideoPerformanceData
            {
                Duration = clock.Now - start,
                VideoLoad = videoStarted,
                VideoDelayedCount = videoDelayedCount,
                VideoUniqueFreezedCount = videoUniqueFreezedCount,
                VideoFailedLoading = videoFailedLoading,
                VideoIsDownloaded = VideoIsDownloaded,
                HwAccelerationDisabled = videoPlayerMetadata?.HardwareAccelerated == false,
                VideoDelayedCachedCount = videoDelayedWithCacheCount,
                VideoUniqueDelayedCachedCount = videoUniqueDelayedWithCacheCount,
                VideoUniqueDelayedCount = videoUniqueDelayedCount
            };
        }

        public int LagsCount => lagMeasurer?.LagsCount ?? 0;

        public void CheckFrameRate(RouteVideo video, bool guiAbove)
        {
            if (video == null) return;
            if (video.VideoPlayer is null) return;
            if (video.VideoPlayerControl is null) return;
            if (video.VideoPlayer.VideoRenderer == null) return;
            if (video.Rider == null) return;

            if (videoFailedLoading)
            {
                try {
                    if (video.VideoPlayer.VideoRenderer.material.GetTexture("_CurrentFrame") != null)
                    {
                        videoFailedLoading = false;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Frame monitoring - Getting the video texture Failed with exception: {Message}", ex.Message);
                }
            }

            var currentFrame = video.VideoPlayer.CurrentFrame;
            var expectedFrame = video.VideoPlayerControl.VideoSyncSource.GetVideoFrameAtDistance((float)video.Rider.LapDistance);

            // Compared against the expected frame saved by the last once-per-second check. For
            // example, 1000 against a saved 880 differs by 120, so the measurers' start times are
            // reset and the frame is not recorded.
            if (Math.Abs(expectedFrame - lastExpectedVideoFrame) > VideoSkipGap)
            {
                lagMeasurer.ResetStartTime();
                if (fpsMeasurer != null)
                {
                    fpsMeasurer.ResetStartTime();
                }
            }
            else
            {
                lagMeasurer.RecordFrame(guiAbove || video.VideoPlayer.IsPaused);
                if (fpsMeasurer != null)
                {
                    fpsMeasurer.RecordFrame(guiAbove || video.VideoPlayer.IsPaused, lagMeasurer.LagsCount);
                }
            }

            var cachedPacketsLow = false;
            if (video.VideoPlayer is AvrPlayerApp avrPlayer)
            {
                // Only this player type reports cached packets, with fewer than 200 counting as
                // low; for any other player the cache is never low.
                cachedPacketsLow = avrPlayer.CachedPacketCount < 200;
            }

            CheckFrameRate(video.VideoPlayer.IsPaused, currentFrame, expectedFrame, cachedPacketsLow);
        }

        public void Finish(RouteVideo video)
        {
            videoPlayerMetadata = video.VideoPlayer.GetLogMetadata();
        }

        internal void CheckFrameRate(bool videoIsPaused, float videoFrame, float videoExpectedFrame, bool lowCache = false)
        {
            var now = clock.Now;

            if (now - lastClock < measureInterval)
                return;

            CheckVideoFrameOffset(videoIsPaused, videoFrame, videoExpectedFrame, now, lowCache);

            lastClock = now;
        }

        private void SaveTheLastValues(float currentFrame, float expectedFrame, TimeSpan now)
        {
            lastExpectedVideoFrame = expectedFrame;
            lastVideoFrame = currentFrame;
            lastVideoFrameTime = now;
        }

        private void CheckVideoFrameOffset(bool videoIsPaused, float currentFrame, float expectedFrame, TimeSpan now, bool lowCache = false)
        {
            // The time from construction to the first sampled check becomes the load time, and
            // this check only seeds the saved values.
            if (videoStarted == TimeSpan.Zero)
            {
                videoStarted = now - start;
                SaveTheLastValues(currentFrame, expectedFrame, now);
                return;
            }

            // A paused video only refreshes the saved values, so time spent paused never counts
            // toward a freeze.
            if (videoIsPaused)
            {
                SaveTheLastValues(currentFrame, expectedFrame, now);
                return;
            }

            if (Math.Abs(expectedFrame - lastExpectedVideoFrame) > VideoSkipGap)
            {
                SaveTheLastValues(currentFrame, expectedFrame, now);
                return;
            }
            else
            {
                lastExpectedVideoFrame = expectedFrame;
            }

            // For example, current 650 and expected 700 are within the default gap of 100, so all
            // delay and freeze states clear. Current 500 against 700 differs by 200 and counts as
            // delayed.
            if (Math.Abs(currentFrame - expectedFrame) <= VideoIgnoreFrameGap)
            {
                isInFreezedState = false;
                isInDelayedState = false;
                isInDelayedStateWithCache = false;
                SaveTheLastValues(currentFrame, expectedFrame, now);
                return;
            }

            // Incremented on every delayed check, so a delay lasting several seconds adds one per
            // second.
            videoDelayedCount++;

            if (Debug) Log.Debug("Frame monitoring - Video frames are delayed.");

            // Second condition to make sure to count only once per unique waiting
            if (!lowCache && !isInDelayedStateWithCache && !isInDelayedState)
            {
                isInDelayedStateWithCache = true;
                videoUniqueDelayedWithCacheCount++;
            }

            // Then counted once per delayed check while the cache is healthy; a low-cache check
            // adds nothing but keeps the state.
            if (!lowCache && isInDelayedStateWithCache)
            {
                videoDelayedWithCacheCount++;
            }

            // Second condition to make sure we don't count two seek delayed in one
            if (!isInDelayedState)
            {
                isInDelayedState = true;
                videoUniqueDelayedCount++;
            }
            // The freeze state is left only when the video gets back within the gap, so one delay
            // counts at most one freeze.
            if (currentFrame == lastVideoFrame)
            {
                // Video freezed
                if (!isInFreezedState && now - lastVideoFrameTime >= TimeSpan.FromSeconds(5))
                {
                    isInFreezedState = true;
                    videoUniqueFreezedCount++;
                    if (Debug) Log.Debug("Frame monitoring - Video is freezed.");
                }
            }
            else
            {
                SaveTheLastValues(currentFrame, expectedFrame, now);
            }
        }
    }
}
