/*
 * Drives a quad from a frame provider. OpenVideo resets playback and asks the provider to open the
 * URL. Each UpdateCurrentFrame passes TargetFrame down; when the provider reports a new frame, the
 * player takes its FrameIndex as CurrentFrame and ends any pending seek. The render texture is
 * created on the first frame whose size is known, then shared with the provider and the quad's
 * material.
 */
using PeldaRia.UI.Controller;
using UnityEngine;

namespace PeldaRia.Video.SydenorVideoPlayer
{
    /// <summary>
    /// Shows the frames of an IFrameProvider on a quad. The provider decodes; VideoPlayerControl
    /// sets TargetFrame and calls UpdateCurrentFrame every update.
    /// </summary>
    public class SydenorVideoPlayer : MonoBehaviourWithLog, IVideoPlayer
    {
        private const float DefaultFps = 29.97f;

        private IFrameProvider frameProvider;
        private RenderTexture texture;
        private float playbackSpeed = 1;
        private bool opened;

        public IFrameProvider FrameProvider
        {
            get => frameProvider;
            set
            {
                frameProvider = value;
                // A provider set after the texture exists receives it at once; one set before gets
                // it on the first sized frame.
                if (frameProvider != null && texture != null) frameProvider.TargetTexture = texture;
            }
        }

        public int PreferedVideoQuality { get; set; }
        public int StreamFrameCount { get; set; }
        public bool Omnimode { get; set; }
        public bool HWAccelerated => true;
        public int CurrentQuality => FrameProvider?.FrameSize.y ?? 0;
        public float TargetFrame { get; set; }
        /// <summary>
        /// A fixed rate, whatever the video's own rate.
        /// </summary>
        public float FrameRate => DefaultFps;
        public float CurrentFrame { get; private set; }
        public float PlaybackSpeed => playbackSpeed;
        public bool IsPaused { get; private set; } = true;
        public bool IsSeeking { get; private set; }
        public bool Initialized => opened && FrameProvider != null && FrameProvider.FirstFrameRecieved;
        public Renderer VideoRenderer { get; private set; }

        private void Awake()
        {
            GameObject video = GameObject.CreatePrimitive(PrimitiveType.Quad);
            video.name = "VideoMesh";
            video.layer = 9;
            video.transform.parent = transform;
            VideoRenderer = video.GetComponent<MeshRenderer>();
        }

        public void OpenVideo(string videoUrl, int streamFramesCount)
        {
            // Stopping first zeroes both frames and clears opened. A null provider throws after
            // opened has been set to true.
            StopVideo();
            StreamFrameCount = streamFramesCount;
            opened = true;
            FrameProvider.OpenVideo(videoUrl);
        }

        /// <summary>
        /// Hands the target to the provider and takes the frame it last showed as the current one.
        /// </summary>
        public void UpdateCurrentFrame()
        {
            if (FrameProvider == null) return;
            FrameProvider.TargetFrame = TargetFrame;
            if (FrameProvider.TryUpdateTexture(out _))
            {
                CurrentFrame = FrameProvider.FrameIndex;
                IsSeeking = false;
                // Built once, at the first frame with a positive height, and kept afterwards even
                // if the provider's frame size changes.
                if (texture == null && FrameProvider.FrameSize.y > 0)
                {
                    texture = new RenderTexture(FrameProvider.FrameSize.x, FrameProvider.FrameSize.y, 0, RenderTextureFormat.ARGB32);
                    FrameProvider.TargetTexture = texture;
                    VideoRenderer.material.SetTexture("_CurrentFrame", texture);
                }
            }
        }

        public void Pause() => IsPaused = true;

        public void Resume() => IsPaused = false;

        public void StopVideo()
        {
            opened = false;
            IsPaused = true;
            // TargetFrame is zeroed too, so the next update asks the provider for frame 0. The
            // texture and the provider stay in place.
            CurrentFrame = TargetFrame = 0;
        }

        public bool SetPlaybackSpeed(float speed)
        {
            if (playbackSpeed == speed) return false;
            playbackSpeed = speed;
            return true;
        }

        public bool Seek(long frame, bool force = false)
        {
            // One seek at a time: while a seek waits for its frame, another is refused with false
            // unless forced.
            if (IsSeeking && !force) return false;
            IsSeeking = true;
            TargetFrame = frame;
            return true;
        }

        public void SetVideoRendererEnabled(bool enabled)
        {
            VideoRenderer.enabled = enabled;
        }
    }
}
