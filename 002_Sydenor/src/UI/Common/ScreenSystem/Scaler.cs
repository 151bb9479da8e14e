/*
 * Computes reference-resolution settings for each family of screens and pushes them into either a
 * uGUI CanvasScaler or a UI Toolkit PanelSettings. Dashboard, training and legacy settings are
 * computed once by ReloadScaling and cached in properties; the update and login settings are built
 * fresh on every read. A screen chooses its family through IScaling.ScalingType, which is compared
 * against the marker classes in ScalingModels, and can clamp the result with its own minimum and
 * maximum. Each reload raises OnScalingChanged and passes the new values to a throttled log
 * helper.
 */
using System;
using System.Collections.Generic;
using NLog;
using Sydenor.Backend.Common.ScreenSystem;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.Common.Screens;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.ScreenSystem
{
    public static class Scaler
    {
        /// <summary>
        /// Both delegates are read only inside ReloadScaling. Assigning either one first triggers
        /// the static constructor, which reloads while they are still null. ReloadScaling must
        /// therefore be called again after they are set, or the defaults (modifier M, multiplier 1)
        /// stay in effect.
        /// </summary>
        public static Func<Backend.User.Settings.UserSettingsDataLocal> LocalUserSettings;
        public static Func<Backend.User.Settings.UserSettingsDataRemote> RemoteUserSettings;
        
        /// <summary>
        /// Holds the subset of CanvasScaler options this class drives. The scale mode is always
        /// ScaleWithScreenSize.
        /// </summary>
        public struct ScalingSettings
        {
            public CanvasScaler.ScreenMatchMode ScreenMatchMode;
            public float MatchWidthOrHeight;
            public Vector2Int ReferenceResolution;
            public CanvasScaler.ScaleMode ScaleMode => CanvasScaler.ScaleMode.ScaleWithScreenSize;
            //we don't support other modes (expand, pixels etc)
            //constantPhysicalSize - for VR
        }
        
        /// <summary>
        /// These three cached values change only inside ReloadScaling.
        /// </summary>
        public static ScalingSettings DashboardScaling { get; private set; }
        public static ScalingSettings TrainingScaling { get; private set; }
        public static ScalingSettings LegacyScaling { get; private set; }
        public static ScalingSettings UpdateScreenScaling => new ScalingSettings
        {
            ScreenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight,
            MatchWidthOrHeight = 0.5f,
            ReferenceResolution = new Vector2Int(1920, 1080), // UI -> Scale Factor -> Match on "Match Width Or Height" (WidthOrHeight=0.5)
        };
        
        public static ScalingSettings LoginScreenScaling => new ScalingSettings
        {
            ScreenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight,
            MatchWidthOrHeight = 0f,
            ReferenceResolution = new Vector2Int(1920, 1080), // UI-> Scale Factor -> Match on "Match Width Or Height" (WidthOrHeight=0)
        };

        /// <summary>
        /// Raised after every ReloadScaling, whether or not any value actually changed.
        /// </summary>
        public static event Action OnScalingChanged;

        private static readonly NLog.ILogger Log;

        /// <summary>
        /// The logger is assigned before ReloadScaling because a reload can reach the log helper,
        /// and GetScalingFor writes to Log.
        /// </summary>
        static Scaler()
        {
            Log = global::PeldaRia.Logging.SydenorLogger.GetLogger();
            ReloadScaling();
        }

        public static void ApplyScaling(IReadOnlyCollection<IScreen> screens)
        {
            foreach (var screen in screens)
            {
                ApplyScaling(screen);
            }
        }

        /// <summary>
        /// Only BaseScreen (through its CanvasScaler) and UitkScreen (through its Panel) are
        /// handled; any other IScreen gets no scaling applied.
        /// </summary>
        public static void ApplyScaling(IScreen screen)
        {
            var scaling = GetScalingFor(screen);
            if (screen is BaseScreen screenBase)
            {
                ApplyScaling(screenBase.GetComponent<CanvasScaler>(), scaling);
            }
            else if (screen is Sydenor.UI.UIToolkit.UitkScreen screenUitk)
            {
                ApplyScaling(screenUitk.Panel, scaling);
            }
        }

        public static void ApplyScaling(CanvasScaler scaler, ScalingSettings scaling)
        {
            scaler.uiScaleMode = scaling.ScaleMode;
            scaler.screenMatchMode = scaling.ScreenMatchMode;
            scaler.matchWidthOrHeight = scaling.MatchWidthOrHeight;
            scaler.referenceResolution = scaling.ReferenceResolution;
        }

        /// <summary>
        /// UI Toolkit has its own scale-mode enum, so the CanvasScaler value is translated here.
        /// Any unmapped value falls back to ScaleWithScreenSize.
        /// </summary>
        public static void ApplyScaling(UnityEngine.UIElements.PanelSettings panel, ScalingSettings scaling)
        {
            panel.scaleMode = scaling.ScaleMode switch
            {
                CanvasScaler.ScaleMode.ConstantPixelSize => UnityEngine.UIElements.PanelScaleMode.ConstantPixelSize,
                CanvasScaler.ScaleMode.ScaleWithScreenSize => UnityEngine.UIElements.PanelScaleMode.ScaleWithScreenSize,
                CanvasScaler.ScaleMode.ConstantPhysicalSize => UnityEngine.UIElements.PanelScaleMode.ConstantPhysicalSize,
                _ => UnityEngine.UIElements.PanelScaleMode.ScaleWithScreenSize,
            };

            // ScreenMatchMode is not copied into the panel; only the match weight and the
            // reference resolution carry over.
            panel.match = scaling.MatchWidthOrHeight;

            panel.referenceResolution = scaling.ReferenceResolution;
        }

        /// <summary>
        /// The dashboard and training values depend on the current platform, DPI and user settings,
        /// so this must run again whenever any of those change.
        /// </summary>
        public static void ReloadScaling()
        {
            DashboardScaling = GetDashboardScaling();
            TrainingScaling = GetTrainingScaling();
            LegacyScaling = GetLegacyScaling();
            OnScalingChanged?.Invoke();
            ScalerAnalyticsHelper.OnScalingUpdate();
        }

        /// <summary>
        /// A null limit falls back to the current reference resolution, which leaves that side
        /// unbounded. Example: reference 2222x1250, max 1920x1080 and no min gives 1920x1080; with
        /// both limits null the settings are returned unchanged.
        /// </summary>
        private static ScalingSettings TryLimit(ScalingSettings settings, Vector2Int? minLimit, Vector2Int? maxLimit)
        {
            var min = minLimit ?? settings.ReferenceResolution;
            var max = maxLimit ?? settings.ReferenceResolution;
            
            var limited = settings;
            limited.ReferenceResolution = new Vector2Int(
                Mathf.Clamp(settings.ReferenceResolution.x, min.x, max.x), 
                Mathf.Clamp(settings.ReferenceResolution.y, min.y, max.y));
            return limited;
        }

        /// <summary>
        /// A screen that implements IScaling gets its family's settings, clamped by its own limits.
        /// A screen with an unrecognised ScalingType gets legacy settings with a warning, and a
        /// screen without IScaling gets unclamped legacy settings.
        /// </summary>
        public static ScalingSettings GetScalingFor(IScreen screen)
        {
            if (screen is IScaling scaling)
            {
                var minLimit = scaling.MinimumReferenceResolution;
                var maxLimit = scaling.MaximumReferenceResolution;
                
                if (scaling.ScalingType == typeof(DashboardScaling))
                {
                    return TryLimit(DashboardScaling, minLimit, maxLimit);
                }

                if (scaling.ScalingType == typeof(TrainingScaling))
                {
                    return TryLimit(TrainingScaling, minLimit, maxLimit);
                }

                if (scaling.ScalingType == typeof(UpdateScreenScaling))
                {
                    return TryLimit(UpdateScreenScaling, minLimit, maxLimit);
                }
                
                if (scaling.ScalingType == typeof(LoginScreenScaling))
                {
                    return TryLimit(LoginScreenScaling, minLimit, maxLimit);
                }                
                
                if (scaling.ScalingType == typeof(LegacyScaling))
                {
                    return TryLimit(LegacyScaling, minLimit, maxLimit);
                }
                
                Log.Warn($"Unknown scaling type {scaling.ScalingType} for screen {screen.name} [{screen.GetType()}]");
                return TryLimit(LegacyScaling, minLimit, maxLimit);
            }

            return LegacyScaling;
        }

        /// <summary>
        /// Chooses a strategy per platform from ScalingConstants. Expand divides a template
        /// resolution by the user's size factor. DPI derives a square reference resolution from the
        /// physical screen size. Both results are raised to at least MinScalingReferenceResolution.
        /// </summary>
        private static ScalingSettings GetDashboardScaling()
        {
            var settings = new ScalingSettings();
            
                var scalingPlatform = ScalingUtils.GetScalingPlatform();

                // When no local settings are available, the middle modifier M is used, which maps
                // to 1. A modifier missing from ScalingConstants.UserScaling would throw at the
                // next line.
                var UserScalingModifier = LocalUserSettings?.Invoke()?.ScalingModifier ?? ScalingModifier.M;
                var userScaling = ScalingConstants.UserScaling[UserScalingModifier];
                var defaultScaling = ScalingConstants.DefaultScalings[scalingPlatform];

                // A non-positive DPI forces the Expand path, which never divides by Platform.Dpi.
                if (defaultScaling == ScalingUtils.ScalingStrategy.Expand || Platform.Dpi <= 0)
                {
                    settings.ScreenMatchMode = CanvasScaler.ScreenMatchMode.Expand;

                    var templateResolution = ScalingConstants.DefaultResolutions[scalingPlatform];
                    // A larger user factor shrinks the reference resolution, which makes the UI
                    // larger. Example: SmallPC 1920x1080 with XL (1.3) gives 1476x830; both values
                    // are above 1040x570, so they are kept.
                    var scaledResolution = new Vector2Int((int)(templateResolution.x / userScaling), (int)(templateResolution.y / userScaling));
                    settings.ReferenceResolution = new Vector2Int(
                        Mathf.Max(ScalingConstants.MinScalingReferenceResolution.x, scaledResolution.x),
                        Mathf.Max(ScalingConstants.MinScalingReferenceResolution.y, scaledResolution.y));
                }
                else if (defaultScaling == ScalingUtils.ScalingStrategy.DPI)
                {
                    // The short native edge in pixels is divided by Platform.Dpi, then scaled by
                    // the tile height over the platform's default factor divided by 2.54. Example
                    // on a phone (4 / 2.54 ≈ 1.575) with a 1080 px edge at 400 DPI: resolution =
                    // tileHeight / 1.575 * 2.7.
                    var shortestScreenEdgePixels = Mathf.Min(Platform.NativeScreenResolution.x, Platform.NativeScreenResolution.y);
                    //heuristical, card is approximately as long as vertical edge of screen
                    var shortestScreenEdgeMillimeters = Consts.Measures.Tiles.LargeTileSize.y;
                    //conversion
                    var defaultDpi = ScalingConstants.DefaultDPIs[scalingPlatform] / 2.54f; //how many pixels per mm on default DPI
                    var currentDpi = shortestScreenEdgePixels / Platform.Dpi; //how many pixels per mm on native DPI 
                    var resolution = shortestScreenEdgeMillimeters / defaultDpi * currentDpi;

                    settings.ScreenMatchMode = CanvasScaler.ScreenMatchMode.Expand;

                    // The same value is used for both axes, so the result is square unless the
                    // minimum lifts one side. Example: 900 becomes 1040x900.
                    var scaledResolution = (int)(resolution / userScaling);
                    settings.ReferenceResolution = new Vector2Int(
                        Mathf.Max(ScalingConstants.MinScalingReferenceResolution.x, scaledResolution),
                        Mathf.Max(ScalingConstants.MinScalingReferenceResolution.y, scaledResolution));
                }
            

            return settings;
        }

        /// <summary>
        /// Follows the same two strategies as the dashboard, but divides by the remote per-platform
        /// multiplier and uses the larger training minimum. A caller can pass forceCustomMultiplier
        /// to compute settings for a multiplier other than the stored one.
        /// </summary>
        public static ScalingSettings GetTrainingScaling(float? forceCustomMultiplier = null)
        {
            var settings = new ScalingSettings();
            

            var scalingPlatform = ScalingUtils.GetScalingPlatform();

            var customMultiplier = forceCustomMultiplier ?? GetTrainingScreenMultiplier();
            var defaultScaling = ScalingConstants.DefaultScalings[scalingPlatform];

            if (defaultScaling == ScalingUtils.ScalingStrategy.Expand || Platform.Dpi <= 0)
            {
                settings.ScreenMatchMode = CanvasScaler.ScreenMatchMode.Expand;

                var templateResolution = ScalingConstants.DefaultResolutions[scalingPlatform];
                // Example: TV 2560x1440 with multiplier 1.25 gives 2048x1152, which is above the
                // 1300x670 minimum.
                var scaledResolution = new Vector2Int((int)(templateResolution.x / customMultiplier), (int)(templateResolution.y / customMultiplier));
                settings.ReferenceResolution = new Vector2Int(
                    Mathf.Max(ScalingConstants.MinTrainingScalingReferenceResolution.x, scaledResolution.x),
                    Mathf.Max(ScalingConstants.MinTrainingScalingReferenceResolution.y, scaledResolution.y));
            }
            else if (defaultScaling == ScalingUtils.ScalingStrategy.DPI)
            {
                var shortestScreenEdgePixels = Mathf.Min(Platform.NativeScreenResolution.x, Platform.NativeScreenResolution.y);
                //heuristical, card is approximately as long as vertical edge of screen
                var shortestScreenEdgeMillimeters = Consts.Measures.Tiles.LargeTileSize.y;
                //conversion
                var defaultDpi = ScalingConstants.DefaultDPIs[scalingPlatform] / 2.54f; //how many pixels per mm on default DPI
                var currentDpi = shortestScreenEdgePixels / Platform.Dpi; //how many pixels per mm on native DPI 
                var resolution = shortestScreenEdgeMillimeters / defaultDpi * currentDpi;

                settings.ScreenMatchMode = CanvasScaler.ScreenMatchMode.Expand;

                var scaledResolution = (int)(resolution / customMultiplier);
                settings.ReferenceResolution = new Vector2Int(
                    Mathf.Max(ScalingConstants.MinTrainingScalingReferenceResolution.x, scaledResolution),
                    Mathf.Max(ScalingConstants.MinTrainingScalingReferenceResolution.y, scaledResolution));
            }            

            return settings;
        }

        /// <summary>
        /// A square reference of UIUtils.DefaultHeight on both axes, with Expand;
        /// MatchWidthOrHeight keeps its default of 0.
        /// </summary>
        private static ScalingSettings GetLegacyScaling()
        {
            return new ScalingSettings()
            {
                ScreenMatchMode = CanvasScaler.ScreenMatchMode.Expand,
                ReferenceResolution = new Vector2Int((int)(UIUtils.DefaultHeight), (int)(UIUtils.DefaultHeight)),
            };
        }

        /// <summary>
        /// Returns 1 when there are no remote settings, no customization map, or no entry for the
        /// current platform tag.
        /// </summary>
        private static float GetTrainingScreenMultiplier()
        {
            var platform = Platform.RuntimePlatform;
            var platformTag = platform.ToPlatformTag();
            var customizations = RemoteUserSettings?.Invoke()?.RideScreenCustomization;
            if (customizations == null)
            {
                return 1f;
            }

            return !customizations.TryGetValue(platformTag, out var customization)
                ? 1f
                : customization.RideScreenScalingMultiplier;
        }

        /// <summary>
        /// Logs scaling changes for diagnostics. Identical updates are skipped, and a log is sent
        /// at most once per MinLogDelay seconds of Time.time.
        /// </summary>
        private static class ScalerAnalyticsHelper
        {
            private const float MinLogDelay = 0.1f;
            
            private static float lastUpdateSent;
            private static Vector2 lastScreenResolution;
            private static Vector2Int lastDashboardScaling;
            private static Vector2Int lastTrainingScaling;

            public static void OnScalingUpdate()
            {
                var screenResolution = Platform.ScreenResolution;
                var dashboardScaling = DashboardScaling.ReferenceResolution;
                var trainingScaling = TrainingScaling.ReferenceResolution;

                //ignore equal changes
                if (lastScreenResolution == screenResolution
                    && lastDashboardScaling == dashboardScaling
                    && lastTrainingScaling == trainingScaling)
                {
                    return;
                }

                // The new values are stored even if the throttle below suppresses this log. A
                // change that arrives within 0.1 s is therefore only reported once a later,
                // different update is sent.
                lastScreenResolution = screenResolution;
                lastDashboardScaling = dashboardScaling;
                lastTrainingScaling = trainingScaling;

                if (Time.time - lastUpdateSent < MinLogDelay)
                {
                    return;
                }

                SendLog();
            }

            public static void SendLog()
            {
                lastUpdateSent = Time.time;
                // Converts pixels to millimetres through inches. Example: 1920 px at 160 DPI gives
                // 1920 / 160 * 25.4 = 304.8 mm.
                var screenSize = lastScreenResolution / Platform.Dpi * 25.4f;
                Log.Info(
                    "Scaling update:\n" +
                    "Screen: {ScreenSizePx}@{Dpi}DPI, approx. {ScreenSizeMm}mm\n" +
                    "Dashboard scaling {Dashboard}, Training scaling {Training}",
                    lastScreenResolution,
                    Platform.Dpi,
                    screenSize,
                    lastDashboardScaling,
                    lastTrainingScaling);
            }
        }
    }
}
