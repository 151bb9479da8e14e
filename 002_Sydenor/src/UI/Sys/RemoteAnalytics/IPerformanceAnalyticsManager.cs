/*
 * Sends performance analytics tied to a training session Guid, using frame-rate monitoring. One
 * event covers video playback with player data, and the other covers activity performance with
 * general analytic data.
 */
using System;
using System.Threading.Tasks;
using Sydenor.UI.Training.Monitoring;

namespace Sydenor.UI.Sys.RemoteAnalytics
{
    public interface IPerformanceAnalyticsManager
    {
        Task SendVideoPerformanceAnalyticsAsync(ITrainingFrameRateMonitoring frameRateMonitoring, IVideoPlayerAnalyticsData videoPlayer, Guid trainingSessionId);
        Task SendActivityPerformanceEventAsync(ITrainingFrameRateMonitoring trainingFrameRateMonitoring, IPerformanceAnalyticData analyticsData, Guid trainingSessionId);
    }
}
