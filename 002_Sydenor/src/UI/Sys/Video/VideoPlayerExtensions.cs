/*
 * Builds log metadata by matching the player's concrete type. The fields are a type name (the
 * frame provider's name for SydenorVideoPlayer), the hardware-acceleration state, and a quality
 * value, which for the AVR player is the frame height FrameSize.y. The Unity player always reports
 * false for acceleration, and any unmatched player type throws ArgumentOutOfRangeException.
 */
using System;
using Sydenor.Backend.Logging.Metrics.Common;
using PeldaRia.Video;
using PeldaRia.Video.SydenorVideoPlayer;
using PeldaRia.Video.SXPlayer;

namespace Sydenor.UI.Sys.Video {
    public static class VideoPlayerExtensions {
        public static VideoPlayerLogMetadata GetLogMetadata(this IVideoPlayer videoPlayer) {
            switch (videoPlayer) {
                case SydenorVideoPlayer sydenorVideoPlayer:
                    return new VideoPlayerLogMetadata(sydenorVideoPlayer.FrameProvider.GetType().Name, sydenorVideoPlayer.HWAccelerated, sydenorVideoPlayer.CurrentQuality);
                case AvrPlayer ffmpegPlayer:
                    return new VideoPlayerLogMetadata(ffmpegPlayer.GetType().Name, ffmpegPlayer.IsHardwareAccelerated, ffmpegPlayer.FrameSize.y);
                case UnityVideoPlayer unityVideoPlayer:
                    return new VideoPlayerLogMetadata(unityVideoPlayer.GetType().Name, false, unityVideoPlayer.CurrentQuality);
            }

            throw new ArgumentOutOfRangeException(nameof(videoPlayer), videoPlayer.GetType().Name, "Unknown video player type");
        }
    }
}
