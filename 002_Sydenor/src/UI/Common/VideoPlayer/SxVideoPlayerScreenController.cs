/*
 * Plays video through an AvrPlayer that draws on its own layer and is seen by its own camera, and
 * reports to the screen through the four callback properties. Playing is only a flag here. Each
 * Update moves the player's target frame forward by frame rate times frame time, starting from the
 * screen's slider position, so the playback position lives in the VideoPlayerScreen slider.
 * Opening goes through AvrPlayer.OpenVideoAsync, and its outcome reaches OnVideoReady or
 * OnVideoOpenFail through AvrPlayerOpenHandler. Awake builds the camera and player objects, and
 * OnDestroy unhooks the events and destroys them.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.Screens;
using PeldaRia.Video.SXPlayer;
using UnityEngine;

namespace Sydenor.UI.Common.VideoPlayer
{
    public class SxVideoPlayerScreenController : AppScreenController, IVideoPlayerController
    {
        /// <summary>
        /// Layer shared by the player object and its camera; the culling mask 1 &lt;&lt; 9 lets
        /// that camera render only this layer.
        /// </summary>
        private const int AvrLayer = 9;

        private AvrPlayer avrPlayer;
        private AvrPlayerOpenHandler openHandler;
        private List<string> videoUrls;
        
        private GameObject videoContainer;
        private VideoPlayerScreen screen;
        private AppSettingsManager appSettings;
        
        public Action VideoReady { get; set; }
        public Action LoadingError { get; set; }
        public Action<float> VideoPlays { get; set; }
        public Action<bool> VideoToggles { get; set; }
        public bool IsPlaying { get; private set; }
        public float FrameRate => (float)avrPlayer.FrameRate;
        public float FrameCount => avrPlayer.FrameCount;

        protected override void Awake()
        {
            base.Awake();
            
            appSettings = IoC.Get<AppSettingsManager>();
            screen = GetComponent<VideoPlayerScreen>();
            openHandler = new AvrPlayerOpenHandler {
                VideoPrepared = OnVideoReady,
                VideoOpenFailed = OnVideoOpenFail
            };

            videoContainer = new GameObject("VideoPlayer");
            videoContainer.layer = AvrLayer;
            var videoCamera = videoContainer.AddComponent<Camera>();
            // Depth -1 renders this camera before cameras of depth 0 or more, and clearing only
            // depth keeps what was already drawn.
            videoCamera.depth = -1;
            videoCamera.clearFlags = CameraClearFlags.Depth;
            videoCamera.cullingMask = 1 << AvrLayer;
            
            var avrGo = new GameObject("AvrPlayer");
            avrGo.transform.parent = videoContainer.transform;
            avrGo.layer = AvrLayer;
            // One unit in front of the camera, so the player object is inside its view.
            avrGo.transform.localPosition = Vector3.forward;
            avrPlayer = avrGo.AddComponent<AvrPlayer>();
            avrPlayer.VideoOpenCompleted += openHandler.OnVideoOpenCompleted;
            avrPlayer.VideoReopenNeeded += openHandler.OnVideoReopenNeeded;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            avrPlayer.VideoOpenCompleted -= openHandler.OnVideoOpenCompleted;
            avrPlayer.VideoReopenNeeded -= openHandler.OnVideoReopenNeeded;
            
            videoContainer.Destroy();
        }

        public void TogglePlay()
        {
            if (IsPlaying)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        public void Seek(float pos)
        {
            // Moves the player to the given frame; later Updates carry on from the slider value.
            avrPlayer.SetTargetFrame(pos, false);
        }

        private void Play()
        {
            // VideoToggles fires only on a real change, not on repeated Play or Pause calls.
            if (!IsPlaying)
            {
                VideoToggles?.Invoke(true);
            }
            IsPlaying = true;
        }

        private void Pause()
        {
            if (IsPlaying)
            {
                VideoToggles?.Invoke(false);
            }
            IsPlaying = false;
        }

        public void OpenVideo(List<string> urls)
        {
            videoUrls = urls;

            var settings = appSettings.Load();
            // The value is 1 for two or more URLs, 0 for a single URL and -1 for an empty list.
            int firstFrame = Math.Min(1, urls.Count - 1);
                
            avrPlayer.OpenVideoAsync(urls, firstFrame, settings.VideoHWAcceleration);
        }

        public void Retry()
        {
            // Reopens the last list passed to OpenVideo.
            OpenVideo(videoUrls);
        }

        protected void Update()
        {
            if (IsPlaying)
            {
                // The position comes from the screen's slider, which OnVideoPlays moves; once it
                // reaches the slider maximum, playback pauses.
                if (screen.CurrentFrame < screen.FrameCount)
                {
                    // At 30 fps and a 0.02 s frame the target moves 0.6 frames per Update, clamped
                    // to the slider maximum.
                    float nextFrame = screen.CurrentFrame + FrameRate * Time.deltaTime;
                    if (nextFrame > screen.FrameCount)
                    {
                        nextFrame = screen.FrameCount;
                    }
                    avrPlayer.SetTargetFrame(nextFrame, false);
                    VideoPlays?.Invoke(nextFrame);
                }
                else
                {
                    Pause();
                }                
            }
        }

        private void OnVideoReady()
        {
            // Shows frame 0 before the screen is told the video is ready.
            avrPlayer.SetTargetFrame(0, false);
            VideoReady?.Invoke();
        }

        private void OnVideoOpenFail()
        {
            LoadingError?.Invoke();
        }
    }
}
