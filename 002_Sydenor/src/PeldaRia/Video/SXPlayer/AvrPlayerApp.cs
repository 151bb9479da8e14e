// Stand-in part of the native FFmpeg player (see AvrPlayer): the route-video face of it, as
// RouteVideo and VideoPlayerControl drive it. The shown frame is the target frame.
using System.Collections.Generic;
using UnityEngine;

namespace PeldaRia.Video.SXPlayer
{
    public class AvrPlayerApp : AvrPlayer, IVideoPlayer
    {
        /// <summary>
        /// Separate from the inherited settable PlaybackSpeed, which the property below hides; code
        /// holding an AvrPlayer reference reads and writes that other value.
        /// </summary>
        private float playbackSpeed = 1;

        public bool Initialized => IsFrameRendered;
        /// <summary>
        /// Hides the inherited CurrentFrame; it changes only in OpenVideo and UpdateCurrentFrame.
        /// </summary>
        public float CurrentFrame { get; private set; }
        float IVideoPlayer.FrameRate => (float)FrameRate;
        public float PlaybackSpeed => playbackSpeed;
        public bool IsPaused { get; private set; } = true;
        public bool IsSeeking => false;
        public int CurrentQuality => FrameSize.y;
        public Renderer VideoRenderer { get; private set; }
        public int StreamFrameCount { get; set; }
        public bool Omnimode { get; set; }

        private void Awake()
        {
            GameObject video = GameObject.CreatePrimitive(PrimitiveType.Quad);
            video.name = "VideoMesh";
            video.layer = 9;
            video.transform.parent = transform;
            VideoRenderer = video.GetComponent<MeshRenderer>();
        }

        /// <summary>
        /// Passes the current UseHardwareAcceleration through, so the flag carries over between
        /// opens.
        /// </summary>
        public void OpenVideo(List<string> videoUrls, int defaultTrackIndex, int streamFramesCount)
        {
            StreamFrameCount = streamFramesCount;
            CurrentFrame = 0;
            OpenVideoAsync(videoUrls, defaultTrackIndex, UseHardwareAcceleration);
        }

        public void OpenVideo(string videoUrl, int streamFramesCount) =>
            OpenVideo(new List<string> { videoUrl }, 0, streamFramesCount);

        /// <summary>
        /// Re-applies the target, which turns IsFrameRendered back on after StopVideo if tracks
        /// exist, and then reports the target as shown. A Seek therefore takes effect on the next
        /// update.
        /// </summary>
        public void UpdateCurrentFrame()
        {
            SetTargetFrame(TargetFrame);
            CurrentFrame = TargetFrame;
        }

        public void Pause() => IsPaused = true;

        public void Resume() => IsPaused = false;

        /// <summary>
        /// Keeps the tracks and TargetFrame and only drops the shown flag, so Initialized is false
        /// until the next update.
        /// </summary>
        public void StopVideo()
        {
            IsPaused = true;
            IsFrameRendered = false;
        }

        public bool SetPlaybackSpeed(float speed)
        {
            // Uses an exact float comparison and returns whether the speed changed.
            if (playbackSpeed == speed) return false;
            playbackSpeed = speed;
            return true;
        }

        public bool Seek(long frame, bool force = false)
        {
            // Always accepted and counted in the stats; frames past 2^24 lose precision in the
            // float target.
            TargetFrame = frame;
            PlaybackStats.SeekCount++;
            return true;
        }

        public void SetVideoRendererEnabled(bool enabled)
        {
            VideoRenderer.enabled = enabled;
        }
    }
}
