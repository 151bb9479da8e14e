/*
 * Video player contract with callback properties for ready, load error, a float-carrying play
 * event and a bool toggle event. It also offers play toggling, seeking, opening from a list of
 * URLs, and retry.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.UI.Common.VideoPlayer
{
    public interface IVideoPlayerController
    {
        Action VideoReady { get; set; }
        Action LoadingError { get; set; }
        Action<float> VideoPlays { get; set; }
        Action<bool> VideoToggles { get; set; }
        bool IsPlaying { get; }
        float FrameRate { get; }
        float FrameCount { get; }
        void TogglePlay();
        void Seek(float position);
        void OpenVideo(List<string> urls);
        void Retry();
    }
}
