/*
 * Chooses and creates the video player component for a given GameObject. ResolvePlayerPreference
 * picks the SX player when FFmpeg is supported and its feature flag is on. Otherwise it picks
 * Unity's player on Android and Windows, and SydenorVideoPlayer on other platforms. CreatePlayer
 * switches on that choice and adds the matching component to the object it is given. The flag is
 * read on each resolve, so a flag change affects the next player created.
 */
using System;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Settings;
using Sydenor.UI.Utils;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using PeldaRia.Video;
using PeldaRia.Video.SydenorVideoPlayer;
using UnityEngine;

namespace Sydenor.UI.Sys.Video {
    
    [UsedImplicitly]
    public class VideoPlayerFactory: IVideoPlayerFactory {
        
        private static readonly ILogger Log                          = SydenorLogger.GetLogger();
        public const           string OsVersionRegexPattern        = @"\s(\d+\.)?(\d+\.)?(\d+)";
        private const          string OsVersionName                = "android";
        
        private readonly IFeatureFlagManager featureFlagManager;
        
        /// <summary>
        /// Rejects a null manager at construction, so later flag reads can use the field without a
        /// null check.
        /// </summary>
        public VideoPlayerFactory(IFeatureFlagManager featureFlagManager) {
            this.featureFlagManager = featureFlagManager ?? throw new ArgumentNullException(nameof(featureFlagManager));
        }

        public VideoPlayerType ResolvePlayerPreference(VideoPlayerPreference playerPref) {
            if (SystemSupportHelper.IsFFmpegSupported && featureFlagManager.GetBool(FeatureFlag.SXPlayer))
                return VideoPlayerType.SXPlayer;
                
            // Android and Windows fall back to Unity's built-in player; every other platform gets
            // SydenorVideoPlayer.
            if (Platform.IsAndroid || Platform.IsWindows) return VideoPlayerType.UnityVideoPlayer;
            return VideoPlayerType.SydenorVideoPlayer;
        }
        
        public IVideoPlayer CreatePlayer(VideoPlayerPreference playerPref, GameObject gameObject, int preferedQuality) {
            // Checked before resolving, because every creation path calls AddComponent on this
            // object.
            if (gameObject == null) throw new ArgumentNullException(nameof(gameObject));
            VideoPlayerType videoPlayerType = ResolvePlayerPreference(playerPref);
            switch (videoPlayerType) {
                case VideoPlayerType.UnityVideoPlayer:
                    return CreateCompatibilityVideoPlayer<UnityVideoPlayer>(gameObject); 
                case VideoPlayerType.SydenorVideoPlayer:
                    return CreateSydenorVideoPlayer(gameObject, preferedQuality);
                case VideoPlayerType.SXPlayer:
                    // Hardware acceleration is forced on here. RouteVideo.Awake then replaces it
                    // with the user's VideoHWAcceleration setting.
                    return CreateSXPlayer(gameObject, true);
                default:
                    // Reached only for a VideoPlayerType value that the switch does not name.
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        private IVideoPlayer CreateSXPlayer(GameObject gameObject, bool hwAcceleration) {
            Log.Info("Using {VideoPlayer}", typeof(global::PeldaRia.Video.SXPlayer.AvrPlayerApp));
            global::PeldaRia.Video.SXPlayer.AvrPlayerApp ffmpegPlayer = gameObject.AddComponent<global::PeldaRia.Video.SXPlayer.AvrPlayerApp>();
            ffmpegPlayer.UseHardwareAcceleration = hwAcceleration;
            ffmpegPlayer.ForceSeekAfterVideoOpen = true;
            return ffmpegPlayer;
        }

        private static IVideoPlayer CreateSydenorVideoPlayer(GameObject gameObject, int preferedQuality) {
            return null;
        }
        
        /// <summary>
        /// Adds both the player and its frame provider to the same GameObject and links them. The
        /// Component constraint is what allows AddComponent on TFrameProvider.
        /// </summary>
        private static IVideoPlayer CreateSydenorVideoPlayer<TFrameProvider>(GameObject gameObject, int preferedQuality) where TFrameProvider : Component, IFrameProvider {
            Log.Info("Using {Player} with frameProvider:{FrameProvider}", "SydenorVideoPlayer", typeof(TFrameProvider).Name);
            global::PeldaRia.Video.SydenorVideoPlayer.SydenorVideoPlayer result = gameObject.AddComponent<global::PeldaRia.Video.SydenorVideoPlayer.SydenorVideoPlayer>();
            TFrameProvider frameProvider = gameObject.AddComponent<TFrameProvider>();
            frameProvider.Debug = AppConfig.DebugVideoPlayer;
            result.FrameProvider = frameProvider;
            result.PreferedVideoQuality = preferedQuality;
            return result;
        }

        /// <summary>
        /// The Component constraint allows AddComponent, and IVideoPlayer lets the added component
        /// be returned without a cast.
        /// </summary>
        private IVideoPlayer CreateCompatibilityVideoPlayer<TVideoPlayer>(GameObject gameObject) where TVideoPlayer : Component, IVideoPlayer {
            Log.Info("Using {VideoPlayer}", typeof(TVideoPlayer));
            return gameObject.AddComponent<TVideoPlayer>();
        }
    }
}
