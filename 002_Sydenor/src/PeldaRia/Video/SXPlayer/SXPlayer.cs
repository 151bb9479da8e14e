// Stand-in for the native single-track FFmpeg player (a decoder and renderer, not rebuilt): it keeps the CDN headers
// its callers record per video URL and empty playback counters; the app creates AvrPlayerApp instead.
using System.Collections.Concurrent;
using PeldaRia.UI.Controller;

namespace PeldaRia.Video.SXPlayer
{
    public class SXPlayer : MonoBehaviourWithLog
    {
        /// <summary>The CDN's cache status header per video URL, for the playback logs.</summary>
        public static readonly ConcurrentDictionary<string, string> MediaCdnCacheStatus = new ConcurrentDictionary<string, string>();

        /// <summary>The storage class header per video URL, for the playback logs.</summary>
        public static readonly ConcurrentDictionary<string, string> MediaCdnStorageClass = new ConcurrentDictionary<string, string>();

        public SXPlayerPlaybackStats PlaybackStats { get; } = new SXPlayerPlaybackStats();
    }
}
