/*
 * Plays one video with Unity's VideoPlayer into a render texture that the screen shows, and
 * reports through the same callback properties as the AvrPlayer controller. When preparation
 * completes, a texture is sized to fit the screen and VideoReady fires; player errors fire
 * LoadingError. Seek only records a request, and Update applies the latest one once 0.1 s pass
 * with no newer request. Otherwise Update passes on the current frame while playing and tracks the
 * furthest time reached. That furthest time and the count of applied seeks go into an analytics
 * event sent when the texture is released on destroy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.UIToolkit.Common.Analytics;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.Video;

namespace Sydenor.UI.Common.VideoPlayer
{
    public class UnityVideoPlayerScreenController : AppScreenController, IVideoPlayerController
    {
        private UnityEngine.Video.VideoPlayer videoPlayer;
        
        /// <summary>
        /// float.MinValue means no pending seek; IsSeeking needs both fields set.
        /// </summary>
        private float seekTime = float.MinValue;
        private float seekPosition = float.MinValue;
        private string videoUrl;
        private string videoName;
        /// <summary>
        /// Count of applied seeks and the furthest playback time in seconds, both sent in the
        /// closing analytics event and reset by Retry.
        /// </summary>
        private int seekCount;
        private double maxTimeSeen;

        private bool IsSeeking => seekTime != float.MinValue && seekPosition != float.MinValue;
        
        public Action VideoReady { get; set; }
        public Action LoadingError { get; set; }
        public Action<float> VideoPlays { get; set; }
        public Action<bool> VideoToggles { get; set; }
        public bool IsPlaying => videoPlayer.isPlaying;
        public float FrameRate => (float)videoPlayer.frameRate;
        public float FrameCount => videoPlayer.frameCount;
        public RenderTexture TargetTexture => videoPlayer.targetTexture;
        
        private GameObject videoContainer;

        protected override void Awake()
        {
            base.Awake();
            
            videoContainer = new GameObject("VideoPlayer");
            videoPlayer = videoContainer.AddComponent<UnityEngine.Video.VideoPlayer>();
            // Layer 5 is Unity's built-in UI layer.
            videoPlayer.gameObject.layer = 5;

            videoPlayer.prepareCompleted += VideoPrepared;
            videoPlayer.errorReceived += (_, _) =>
            {
                // Events can arrive after this component is destroyed; they are ignored then.
                if(IsDestroyed)
                    return;
                
                LoadingError?.Invoke();
            };
            videoPlayer.renderMode = VideoRenderMode.RenderTexture;
            videoPlayer.skipOnDrop = false;
        }

        private void VideoPrepared(UnityEngine.Video.VideoPlayer source)
        {
            if (IsDestroyed)
                return;

            var videoPlayerScreen = GetComponent<VideoPlayerScreen>();
            float targetWidth, targetHeight;

            // Fits the video inside the screen and keeps its aspect ratio: a 1920x1080 screen
            // (1.78) and a 640x480 video (1.33) give 1440x1080, while a wider video fills the
            // width instead.
            float targetRatio = videoPlayerScreen.Width / videoPlayerScreen.Height;
            float originalRatio = videoPlayer.width / (float) videoPlayer.height;

            if (originalRatio > targetRatio)
            {
                targetWidth = videoPlayerScreen.Width;
                targetHeight = targetWidth / originalRatio;
            }
            else
            {
                targetHeight = videoPlayerScreen.Height;
                targetWidth = targetHeight * originalRatio;
            }

            // The casts drop fractions of a pixel; CreateRenderTexture returns null if the texture
            // can't be created.
            videoPlayer.targetTexture = CreateRenderTexture((int) targetWidth, (int) targetHeight);
            VideoReady?.Invoke();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            // Sends the analytics event while the player can still be read, before its container
            // is destroyed.
            ReleaseRenderTexture();
            
            videoPlayer.prepareCompleted -= VideoPrepared;
            videoPlayer.errorReceived -= (_, _) => { LoadingError?.Invoke(); };

            videoContainer.Destroy();
        }

        private void Update()
        {
            if (IsSeeking)
            {
                // Each Seek call restarts the 0.1 s wait, so while the slider is dragged only the
                // last position is applied.
                if (Time.time - seekTime > 0.1f)
                {
                    videoPlayer.frame = (long) seekPosition;
                    seekTime = float.MinValue;
                    seekPosition = float.MinValue;
                    seekCount++;
                }
                // While a seek is pending, frame reports and furthest-time tracking both pause.
                return;
            }
            else if (IsPlaying)
            {
                VideoPlays?.Invoke(videoPlayer.frame);
            }
            
            // Keeps the highest time seen, so seeking back doesn't lower the reported progress.
            maxTimeSeen = Math.Max(videoPlayer.time, maxTimeSeen);
        }

        public void TogglePlay()
        {
            if (IsPlaying)
            {
                videoPlayer.Pause();
            }
            else
            {
                videoPlayer.Play();
            }
            // Reports the playing state as read after the Play or Pause call.
            VideoToggles?.Invoke(IsPlaying);
        }

        public void Seek(float position)
        {
            seekTime = Time.time;
            seekPosition = position;
        }

        public void OpenVideo(List<string> urls)
        {
            // An empty list is only logged; the player's url is then set to null and the method
            // returns before analytics.
            if (urls.IsNullOrEmpty())
            {
                log.Error("Expected some video URL");
            }

            videoUrl = urls.FirstOrDefault();
            videoPlayer.url = videoUrl;
            if(string.IsNullOrEmpty(videoUrl))
                return;
            try
            {
                // The analytics name is the last segment of the URL's path, so a path ending in
                // intro.mp4 gives intro.mp4; a URL that can't be parsed gives "unknown".
                Uri uri = new Uri(videoUrl);
                videoName = Path.GetFileName(uri.LocalPath);
            }
            catch (Exception e)
            {
                log.Error("Cannot parse video URL: " + videoUrl, e);
                videoName = "unknown";
            }

            AnalyticsExtensions.Fire("custom-video-player", $"video-opened/video/{videoName}");
        }

        public void Retry()
        {
            // A retry counts as a fresh viewing for analytics.
            seekCount = 0;
            maxTimeSeen = 0d;
            OpenVideo(new List<string> {videoUrl});
        }

        private RenderTexture CreateRenderTexture(int width, int height)
        {
            RenderTexture renderTexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32, 0)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                useMipMap = false
            };
            
            if (renderTexture.Create())
            {
                return renderTexture;
            }
            
            return null;
        }

        private void ReleaseRenderTexture()
        {
            try
            {
                // Progress is the furthest time as a percentage of the length: 45 s of a 60 s
                // video gives 75. Errors here are logged, so the texture is still released.
                var progress = (int) Math.Round(maxTimeSeen / videoPlayer.length * 100);
                AnalyticsExtensions.Fire("custom-video-player",
                    $"video-closed/video/{videoName}/progress/{progress}/seek-count/{seekCount}");
            }
            catch (Exception e)
            {
                log.Error("Error while calculating video progress for analytics", e);
            }
            
            videoPlayer.targetTexture?.Release();
        }
    }
}
