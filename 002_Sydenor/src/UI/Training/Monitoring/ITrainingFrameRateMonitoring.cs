/*
 * Monitors frame rate for a RouteVideo. CheckFrameRate takes the video and a flag for GUI drawn
 * above it, and Finish takes the video. Results come as LagsCount, a continuous FpsInfo list, an
 * overall FpsInfo and VideoPerformanceData, and VideoIsDownloaded is write-only.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training.Analytics;
using Sydenor.UI.Sys.Video;
using static PeldaRia.Utils.FpsMeasurer;

namespace Sydenor.UI.Training.Monitoring
{
    public interface ITrainingFrameRateMonitoring
    {
        bool VideoIsDownloaded { set; }

        int LagsCount { get; }
        VideoPerformanceData GetResult();

        List<FpsInfo> ContinuousMetrics { get; }
        FpsInfo OverallMetrics { get; }


        void CheckFrameRate(RouteVideo video, bool guiAbove);
        void Finish(RouteVideo video);
    }
}
