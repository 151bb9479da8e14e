/*
 * Contract for a frame source that renders into TargetTexture: the caller sets TargetFrame and
 * polls TryUpdateTexture, which reports whether a new frame arrived.
 */
using UnityEngine;

namespace PeldaRia.Video.SydenorVideoPlayer
{
    public interface IFrameProvider
    {
        RenderTexture TargetTexture { get; set; }
        bool FirstFrameRecieved { get; }
        bool NeedFlip { get; }
        bool NeedReset { get; }
        Vector2Int FrameSize { get; }
        float TargetFrame { get; set; }
        int FrameIndex { get; }
        float RecommendedPlaybackSpeed { get; set; }
        bool Debug { get; set; }
        void OpenVideo(string videoUrl);
        bool TryUpdateTexture(out float targetFrame);
    }
}
