/*
 * Two contracts. IVideoPlayerAnalyticsData pairs an IVideoPlayer with a name. The collector takes
 * the route id, quality, player preference, player type and downloaded state through chained With
 * calls, each of which returns the collector, and then SendAsync.
 */
using Sydenor.Backend.Settings;
using Sydenor.UI.Sys.Video;
using PeldaRia.Video;
using System.Threading.Tasks;

namespace Sydenor.UI.Sys.RemoteAnalytics
{
    public interface IVideoPlayerAnalyticsData
    {
        IVideoPlayer VideoPlayer { get; }
        string Name { get; }
    }

    public interface IVideoPlayerUsedEventDataCollector
    {
        IVideoPlayerUsedEventDataCollector WithRoutId(int routeId);
        IVideoPlayerUsedEventDataCollector WithVideoQuality(int quality);
        IVideoPlayerUsedEventDataCollector WithPlayerPreferences(VideoPlayerPreference pref);
        IVideoPlayerUsedEventDataCollector WithVideoPlayerType(VideoPlayerType type);
        IVideoPlayerUsedEventDataCollector WithDownloadedVideo(bool wasDownloaded);
        Task SendAsync();
    }
}
