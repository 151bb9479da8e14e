/*
 * Plays route video on its own camera and keeps it in step with the rider. Awake resolves services
 * through the IoC container and asks the player factory for a player on a child object. It wraps
 * that player in a VideoPlayerControl, which reads speed and distance back from this component,
 * and builds a video camera that draws behind the main one. Callers then supply sync points
 * through SetVideoPoints and sources through SetVideoUrl. Update does nothing until the player,
 * the sync source and both rider sources are all set, and it passes the user's maximum video
 * quality to the AVR player every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.UI.Sys.GraphicQuality;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Utils;
using PeldaRia.Logging;
using PeldaRia.UI.Controller;
using PeldaRia.Video;
using PeldaRia.Video.SXPlayer;
using UnityEngine;
using ILog = NLog.ILogger;

namespace Sydenor.UI.Sys.Video {

    public class RouteVideo: MonoBehaviourWithLog, ISpeedSource, IDistanceSource, IVideoPlayerAnalyticsData {
        private GameObject                  videoPlayerGo;
        private IUserSettingsManager        userSettingsManager;
        private IVideoPlayerFactory         playerFactory;
        private AppSettingsManager          appSettings;
        private IFeatureFlagManager         featureFlagManager;
        
        public VideoPlayerControl VideoPlayerControl { get; private set; }
        public IVideoPlayer       VideoPlayer        { get; private set; }
        public string             Name               => VideoPlayer?.GetType().Name ?? string.Empty;
        public IRouteRider        Rider              { get; set; }
        public Camera             UnityCamera        { get; private set; }
        
        public VideoSource             SelectedVideoSource { get; private set; }
        public List<string>            SelectedVideoUrls   { get; private set; }
        /// <summary>
        /// True only when FFmpeg is supported and both feature flags are on. SetVideoUrl uses it to
        /// decide whether the AVR player gets the whole URL list.
        /// </summary>
        public bool                    SupportsAvr         => SystemSupportHelper.IsFFmpegSupported && featureFlagManager.GetBool(FeatureFlag.AdaptiveVideoResolution) && featureFlagManager.GetBool(FeatureFlag.SXPlayer);

        private void Awake() {
            playerFactory  = IoC.Get<IVideoPlayerFactory>();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            appSettings = IoC.Get<AppSettingsManager>();
            featureFlagManager = IoC.Get<IFeatureFlagManager>();

            // VideoPlayer must be on different layer than Camera because Cesium menu collider has priority there :(
            videoPlayerGo = new GameObject("VideoPlayer") { layer = 9 };

            AppSettingsData settings = appSettings.Load();
            VideoPlayer = playerFactory.CreatePlayer(userSettingsManager.GetLocalSettings().VideoPlayerPreference, videoPlayerGo, settings.VideoQuality);
            // The factory creates the AVR player with hardware acceleration on, and this line
            // replaces that with the user's saved setting.
            if (VideoPlayer is AvrPlayerApp avrPlayerApp) {
                avrPlayerApp.UseHardwareAcceleration = settings.VideoHWAcceleration;
            }
                    
            // The control reads Speed, LapDistance and RouteDistance from this component. With no
            // Rider these all return 0, and negative rider distances are clamped to 0.
            VideoPlayerControl = new VideoPlayerControl {
                RiderDistance = this,
                RiderSpeed    = this
            };
            VideoPlayerControl.SetVideoPlayer(VideoPlayer);

            GameObject go = new GameObject("VideoCamera");
            go.transform.parent = transform;
            go.layer    = 9;
            UnityCamera = go.AddComponent<Camera>();

            UnityCamera.depth         = -1; // behind main camera
            // With Depth clearing, the colour buffer is left as it is, so this camera draws over
            // whatever was drawn before it without wiping the frame.
            UnityCamera.clearFlags    = CameraClearFlags.Depth;
            // 512 is bit 9, so this camera renders only layer 9, which is the layer given to both
            // the camera object and the player object.
            UnityCamera.cullingMask = 512; // for culling mask to TransparentFX layer (the backgroundImage is inside it)
            UnityCamera.nearClipPlane = 0.05f;

            // Disable the main Camera AudioListener when our Camera provides own
            // The extra Camera is for video playback and it adds an AudioListener too
            go.AddComponent<AudioListener>(); // should be before disabling, otherwise it's enabled back
            AudioListener mainCameraAudioListener = Camera.main?.GetComponent<AudioListener>();
            if (mainCameraAudioListener != null) mainCameraAudioListener.enabled = false;

            videoPlayerGo.transform.parent        = go.transform;
            // Puts the player object one unit ahead along the camera's local forward axis, well
            // beyond the 0.05 near clip plane, so the camera can see it.
            videoPlayerGo.transform.localPosition = Vector3.forward;
        }

        /// <summary>
        /// Undoes the Awake step that disabled the main camera's AudioListener. It finds the
        /// listener through Camera.main at destroy time.
        /// </summary>
        private void OnDestroy() {
            // Reenable the main Camera AudioListener
            AudioListener mainCameraAudioListener = Camera.main?.GetComponent<AudioListener>();
            if (mainCameraAudioListener != null) mainCameraAudioListener.enabled = true;
        }

        /// <summary> The meters per second of the rider's bike.</summary>
        public float Speed => (float)(Rider?.Speed ?? 0);

        /// <summary> The actual distance of the user on lap in km(meters for treadflows) </summary>
        public float LapDistance => (float) Math.Max(0d, Rider?.LapDistance ?? 0d);

        /// <summary> The actual distance of the user in the route in km(meters for treadflows)</summary>
        public float RouteDistance => (float)Math.Max(0d, Rider?.RouteDistance ?? 0d);

        public bool Prepared => VideoPlayer.Initialized;

        /// <summary>
        /// Assigned only after the open call returns, while SelectedVideoSource is set before it.
        /// If opening throws, the two properties disagree.
        /// </summary>
        public VideoSource VideoSource { get; private set; }

        private void Update() {
            // VideoSyncSource stays null until SetVideoPoints runs, so playback speed and quality
            // are not driven before that call.
            if (VideoPlayerControl == null) return;
            if (VideoPlayerControl.VideoPlayer == null || VideoPlayerControl.VideoSyncSource == null ||  VideoPlayerControl.RiderDistance == null || VideoPlayerControl.RiderSpeed == null) return;
            
            // This is deprecated because of replay functionality.
            if (VideoPlayerControl.Route == null)
                VideoPlayerControl.UpdateVideoPlaybackSpeed();

            // Read every frame so that a change to the quality limit takes effect during playback.
            int userMaximumVideoQualityLevel = GraphicsQualityController.SharedInstance.MaximumVideoQualityLevel;
            
            // update quality in AVR
            if (VideoPlayer is AvrPlayerApp avrPlayerApp) avrPlayerApp.MaxTrackIndex = userMaximumVideoQualityLevel;
        }

        public void SetVideoPoints(IReadOnlyList<RouteVideoPointData> videoPoints) {
            // Select is lazy, so VideoPointsSync enumerates videoPoints itself. Each distance and
            // video time is narrowed from double to float.
            IEnumerable<VideoPoint> points = videoPoints.Select(x => new VideoPoint {
                Distance = (float)x.Distance,
                Time     = (float)x.VideoTime
            });
            VideoPlayerControl.VideoSyncSource = new VideoPointsSync(points, 29.97f);
        }

        public void SetVideoUrl(string videoUrl, VideoSource videoSource, int streamFramesCount) {
            // Wraps the single URL in a list and uses index 0 as the default.
            SetVideoUrl(new List<string> {videoUrl}, 0, videoSource, streamFramesCount);
        }

        public void SetVideoUrl(List<string> videoUrls, int defaultIndex, VideoSource videoSource, int streamFramesCount) {
            VideoPlayerControl.AllowUpdate = true;
            SelectedVideoUrls              = videoUrls;
            SelectedVideoSource            = videoSource;

            // First() throws InvalidOperationException on an empty list, after the URLs and source
            // have already been stored.
            string firstUrl = videoUrls.First();
            
            // Only the AVR branch uses defaultIndex. For example, two URLs with defaultIndex 1 on
            // a non-AVR player open the URL at index 0 and log the warning.
            if (VideoPlayer is AvrPlayerApp avrVideoPlayer && SupportsAvr)
                avrVideoPlayer.OpenVideo(videoUrls, defaultIndex, streamFramesCount);  // AVR (adaptive video resolution)
            else {
                if (videoUrls.Count > 1) log.Warn("AVR not supported - using first track.");
                VideoPlayer.OpenVideo(firstUrl, streamFramesCount);
            }
                    
            VideoSource = videoSource;
        }

        public void SetMultiLap(int lapCount, double lapLength) {
            VideoPlayerControl.SetMultiLap(lapCount, lapLength);
        }
    }
}
