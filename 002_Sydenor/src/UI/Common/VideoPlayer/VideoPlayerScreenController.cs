/*
 * Drives playback for the video player screen by stepping the player's target frame itself.
 * OpenVideo starts an async open with a quality index and the hardware acceleration setting. The
 * open handler then reports success, which seeks to frame 0 and raises VideoReady, or failure,
 * which raises LoadingError. While IsPlaying is set, Update advances from the screen's current
 * frame by frame rate times frame time, reports the new frame through VideoPlays and pauses at the
 * end. The player lives on its own GameObject, which Awake creates and OnDestroy destroys.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Settings;
using PeldaRia.Video.SXPlayer;
using Sydenor.UI.Common.Screens;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Sydenor.UI.Common.VideoPlayer {
    public class VideoPlayerScreenController : AppScreenController {

        private AvrPlayer avrPlayer;
        private AvrPlayerOpenHandler openHandler;

        private List<string> videoUrls;

        private GameObject videoContainer;
        private VideoPlayerScreen screen;

        private AppSettingsManager appSettings;

        public Action VideoReady;
        public Action<float> VideoPlays;
        public Action LoadingError;
        public Action<bool> VideoToggles;

        public bool IsPlaying { get; private set; }

        public float FrameRate => (float)avrPlayer.FrameRate;
        public float FrameCount => avrPlayer.FrameCount;

        protected override void Awake() {
            base.Awake();
            appSettings = Caliburn.Micro.IoC.Get<AppSettingsManager>();

            openHandler = new AvrPlayerOpenHandler {
                VideoPrepared = OnVideoReady,
                VideoOpenFailed = OnVideoOpenFail
            };

            videoContainer = new GameObject("VideoPlayer");
            avrPlayer = videoContainer.AddComponent<AvrPlayer>();

            avrPlayer.Layer = 5;
            avrPlayer.VideoOpenCompleted += openHandler.OnVideoOpenCompleted;
            avrPlayer.VideoReopenNeeded += openHandler.OnVideoReopenNeeded;
            // Update reads CurrentFrame and FrameCount from this screen, so the controller must
            // sit on a GameObject that has a VideoPlayerScreen.
            screen = GetComponent<VideoPlayerScreen>();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            avrPlayer.VideoOpenCompleted -= openHandler.OnVideoOpenCompleted;
            avrPlayer.VideoReopenNeeded -= openHandler.OnVideoReopenNeeded;
            videoContainer.Destroy();
        }

        public void TogglePlay() {
            if (IsPlaying) {
                Pause();
            } else {
                Play();
            }
        }

        public void Seek(float pos) {
            avrPlayer.SetTargetFrame(pos);
        }

        private void Play() {
            if (!IsPlaying) {
                // VideoToggles fires only on a real state change, so repeated Play or Pause calls
                // raise nothing.
                VideoToggles?.Invoke(true);
            }
            IsPlaying = true;
        }

        private void Pause() {
            if (IsPlaying) {
                VideoToggles?.Invoke(false);
            }
            IsPlaying = false;
        }

        public void OpenVideo(List<string> urls) {
            videoUrls = urls;
            var appSettingsData = appSettings.Load();
            // Picks the second URL when there are two or more, otherwise the first. For example, 3
            // URLs give index 1, 1 URL gives 0, and an empty list gives -1.
            var qualityIndex = Math.Min(1, urls.Count - 1);
            avrPlayer.OpenVideoAsync(urls, qualityIndex, appSettingsData.VideoHWAcceleration);
        }

        public void Retry() {
            // Reopens the last URL list, applying the quality choice again and reloading the
            // current settings.
            OpenVideo(videoUrls);
        }

        protected void Update() {
            if (IsPlaying) {
                if (screen.CurrentFrame < screen.FrameCount) {
                    // For example, at 30 fps and a 0.02 s frame, frame 100 advances to 100.6. The
                    // target is capped at FrameCount, and the first frame at or past the end
                    // pauses playback.
                    float framePosition = screen.CurrentFrame + FrameRate * Time.deltaTime;
                    if (framePosition > screen.FrameCount) framePosition = screen.FrameCount;
                    avrPlayer.SetTargetFrame(framePosition);
                    VideoPlays?.Invoke(framePosition);
                } else {
                    Pause();
                }
            }
        }

        private void OnVideoReady() {
            avrPlayer.SetTargetFrame(0);
            VideoReady?.Invoke();
        }

        private void OnVideoOpenFail() {
            LoadingError?.Invoke();
        }
    }
}
