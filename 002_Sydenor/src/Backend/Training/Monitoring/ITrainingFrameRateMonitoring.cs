/*
 * Contract for frame-rate monitoring of a RouteVideo: CheckFrameRate takes the video and a
 * GUI-above flag, Finish takes the video, and results come back as counts, FpsInfo values or
 * GetResult.
 */
using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.UI.Sys.Video;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training.Monitoring
{
    public interface ITrainingFrameRateMonitoring
    {
        /// <summary>
        /// Write-only: callers can set it but never read it.
        /// </summary>
        bool VideoIsDownloaded { set; }
        int LagsCount { get; }
        VideoPerformanceData GetResult();
        List<FpsMeasurer.FpsInfo> ContinuousMetrics { get; }
        FpsMeasurer.FpsInfo OverallMetrics { get; }
        void CheckFrameRate(RouteVideo video, bool guiAbove);
        void Finish(RouteVideo video);
    }
}
