/*
 * Maps a player preference to a VideoPlayerType, and creates an IVideoPlayer on a GameObject with
 * a preferred quality.
 */
using Sydenor.Backend.Settings;
using PeldaRia.Video;
using UnityEngine;

namespace Sydenor.UI.Sys.Video
{
    public interface IVideoPlayerFactory
    {
        VideoPlayerType ResolvePlayerPreference(VideoPlayerPreference playerPref);
        IVideoPlayer CreatePlayer(VideoPlayerPreference playerPref, GameObject gameObject, int preferedQuality);
    }
}
