/*
 * Picks a scaling mode and reference resolution for the current screen type and keeps them in step
 * with changes in screen size. Each frame, Update recomputes the settings only when
 * Platform.ScreenResolution differs from the last value seen, then calls Handle to apply them;
 * ForceUpdate does both on demand. Recomputing also locks the device to landscape, picks a branch
 * by ScreenResolutionType and then raises ScalerSettingsChanged. The Design3 branch derives the
 * resolution from platform, user modifier and DPI, and a nested helper logs each new result five
 * seconds after the last change.
 */
using System;
using System.Collections;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Consts;
using UnityEngine;
using UnityEngine.UI;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using Sydenor.UI.UIToolkit;

namespace Sydenor.UI.Common.Scaling
{
    public class MyCanvasScaler : CanvasScaler
    {
        // Fields

        private Design3ScalingAnalyticsHelper analyticsHelper;

        /// <summary>
        /// Starts at zero, so the first Update sees a change and computes the settings.
        /// </summary>
        private Vector2 lastKnownResolution = Vector2.zero;

        // Properties & Auto Properties

        public ScreenType ScreenResolutionType { get; set; } = ScreenType.Design3;

        /// <summary>
        /// Hides the base property: it writes the protected field and mirrors the value into the UI
        /// Toolkit panel settings when they exist. Code that holds a plain CanvasScaler reference
        /// uses the base property and skips this mirroring.
        /// </summary>
        public new Vector2 ReferenceResolution
        {
            get { return referenceResolution; }
            set
            {
                referenceResolution = value;

                UnityEngine.UIElements.PanelSettings panelSettings = UitkScreensManager.Instance?.PanelSettings;
                if (panelSettings != null)
                {
                    // Rounded to whole pixels; for example 1669.57 x 939.13 becomes 1670 x 939.
                    panelSettings.referenceResolution = new Vector2Int(Mathf.RoundToInt(value.x), Mathf.RoundToInt(value.y));
                }
            }
        }

        // Events

        public Action ScalerSettingsChanged;

        // Delegates

        public Func<UserSettingsDataLocal> LocalUserSettings;

        // Public variables

        public Vector2 MinimumReferenceResolution = Vector2.zero;

        /// <summary>
        /// Read only in the legacy branch; when false, that branch ignores the user's UIScale and
        /// uses 1.
        /// </summary>
        public bool AllowLegacyScaling;

        // Public methods

        public void ForceUpdate()
        {
            // Settings are recomputed before Handle so the new values are applied in the same
            // call, even when the resolution has not changed.
            UpdateScalingSettings();
            Handle();
        }

        // Overriden methods

        protected override void Awake()
        {
            // The helper exists only after Awake; UpdateDesign3ScaleSettings checks it for null,
            // so scaling still works if it runs earlier.
            base.Awake();
            analyticsHelper = new Design3ScalingAnalyticsHelper();
        }

        // Private methods

        private void Update()
        {
            if (lastKnownResolution != Platform.ScreenResolution)
            {
                lastKnownResolution = Platform.ScreenResolution;
                UpdateScalingSettings();
            }

            // Runs every frame, whether or not the settings were recomputed.
            Handle();
        }

        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        private void UpdateScalingSettings()
        {
            // A portrait device is first forced to landscape-left; then only the two landscape
            // directions are allowed and autorotation is switched on, so the screen can turn
            // between them but not back to portrait.
            if (UnityEngine.Screen.orientation == ScreenOrientation.Portrait)
            {
                UnityEngine.Screen.orientation = ScreenOrientation.LandscapeLeft;
            }

            UnityEngine.Screen.autorotateToLandscapeLeft = true;
            UnityEngine.Screen.autorotateToLandscapeRight = true;
            UnityEngine.Screen.autorotateToPortraitUpsideDown = false;
            UnityEngine.Screen.autorotateToPortrait = false;

            UnityEngine.Screen.orientation = ScreenOrientation.AutoRotation;

            switch (ScreenResolutionType)
            {
                case ScreenType.BaseUpdateScreen:

                    this.uiScaleMode = ScaleMode.ScaleWithScreenSize;
                    this.screenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
                    // for some reason cutting off screen from the right side if we take reference resolution 1280x720 what
                    // is a bit confusing, so temporary i've made it 1920x1080 and now all is fine, i.e. screen is
                    // scaled up to fit the background layers
                    ReferenceResolution = new Vector2(1920f, 1080f);
                    // 0.5 weighs screen width and height equally when matching the 1920x1080
                    // reference.
                    this.matchWidthOrHeight = 0.5f;
                    break;

                case ScreenType.LoginScreen:

                    this.uiScaleMode = ScaleMode.ScaleWithScreenSize;
                    this.screenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
                    // 0 matches on width only.
                    this.matchWidthOrHeight = 0f;
                    ReferenceResolution = new Vector2(1920, 1080);
                    break;

                case ScreenType.RegisterScreen:

                    this.uiScaleMode = ScaleMode.ScaleWithScreenSize;
                    // Expand with a portrait-shaped 360x640 reference.
                    this.screenMatchMode = ScreenMatchMode.Expand;
                    ReferenceResolution = new Vector2(360, 640);
                    break;

                case ScreenType.Design3:
                    UpdateDesign3ScaleSettings();

                    break;

                default:

                    // Legacy
                    // Is *NOT* used in the new design by default but can be enforced by changing this.AllowLegacyScaling to true
                    // and also this.ScreenResolutionType to ScreenType.Old.
                    float scale = 1f;

                    // Missing delegate or settings leaves scale at 1.
                    UserSettingsDataLocal settings = LocalUserSettings?.Invoke();
                    if (settings != null && AllowLegacyScaling)
                    {
                        scale = settings.UIScale;
                    }

                    this.uiScaleMode = ScaleMode.ScaleWithScreenSize;
                    this.screenMatchMode = ScreenMatchMode.Expand;

                    // For example, UIScale 1.25 gives a square reference of 0.8 × DefaultHeight,
                    // so the UI is drawn 25% larger.
                    float refRes = UIUtils.DefaultHeight / scale;
                    ReferenceResolution = new Vector2(refRes, refRes);
                    break;
            }

            // Raised after every recompute, even when the resulting values did not change.
            ScalerSettingsChanged?.Invoke();
        }

        private void UpdateDesign3ScaleSettings()
        {
            ScalingUtils.ScalingPlatformType platform = ScalingUtils.GetScalingPlatform();

            // Falls back to modifier M, factor 1, when there is no delegate or no settings.
            ScalingUtils.ScalingModifier modifier = (ScalingUtils.ScalingModifier?)LocalUserSettings?.Invoke()?.ScalingModifier ?? ScalingUtils.ScalingModifier.M;
            ScalingUtils.ScalingStrategy strategy = ScalingConstants.DefaultScalings[platform];

            // Expand is also used when Dpi is zero or negative, because the DPI formula divides by
            // it.
            if (strategy == ScalingUtils.ScalingStrategy.Expand || Platform.Dpi <= 0.0f)
            {
                this.uiScaleMode = ScaleMode.ScaleWithScreenSize;
                this.screenMatchMode = ScreenMatchMode.Expand;

                // Example for SmallPC with modifier L: 1920x1080 / 1.15 gives about 1669.6 x
                // 939.1, which is above the floor and kept. A larger modifier lowers the reference
                // resolution and so enlarges the UI.
                SetReferenceResolution(ScalingConstants.DefaultResolutions[platform] / ScalingConstants.UserScaling[modifier]);
            }
            else if (strategy == ScalingUtils.ScalingStrategy.DPI)
            {
                // Is calculated as follows: recommended tile size / expected dpcm * actual size in cm / user scaling
                // (where dpcm stands for dots per centimeter and is computed as dpi / 2.54)

                float screenResolution = Mathf.Min(Platform.NativeScreenResolution.x, Platform.NativeScreenResolution.y);
                // The shorter native side is used. Phone example: expectedDpm = 4 / 2.54 ≈ 1.575;
                // with a 1080-pixel short side at 400 DPI, actualDpm = 2.7; newResolution = tile
                // size / 1.575 × 2.7 ≈ 1.714 × tile size.
                float recommendedTileSize = Measures.Tiles.LargeTileSize.y;
                float expectedDpm = ScalingConstants.DefaultDPIs[platform] / 2.54f;
                float actualDpm = screenResolution / Platform.Dpi;
                float newResolution = recommendedTileSize / expectedDpm * actualDpm;

                this.uiScaleMode = ScaleMode.ScaleWithScreenSize;
                this.screenMatchMode = ScreenMatchMode.Expand;

                float newResValue = newResolution / ScalingConstants.UserScaling[modifier];
                // One value is used for both axes and then clamped per axis, so 800 becomes 1040 x
                // 800, since only the x floor applies.
                SetReferenceResolution(new Vector2(newResValue, newResValue));
            }

            // Reads the field after clamping, so the log shows the resolution that was actually
            // set.
            if (analyticsHelper != null && analyticsHelper.OnScalingUpdate(modifier, platform, strategy, Platform.ScreenResolution, this.referenceResolution))
            {
                SendDesign3ScalingAnalytics();
            }
        }

        private void SetReferenceResolution(Vector2 refRes)
        {
            // Each axis takes the largest of the caller's minimum, the global 1040x570 floor and
            // the requested value.
            ReferenceResolution = new Vector2(Mathf.Max(MinimumReferenceResolution.x, ScalingConstants.MinScalingReferenceResolution.x, refRes.x),
                Mathf.Max(MinimumReferenceResolution.y, ScalingConstants.MinScalingReferenceResolution.y, refRes.y));
        }

        #region Design3ScalingAnalytics

        private void SendDesign3ScalingAnalytics()
        {
            // Restarting the named coroutine means that several changes within five seconds
            // produce a single log entry with the latest values.
            StopCoroutine(nameof(LateAnalyticsSend));
            StartCoroutine(nameof(LateAnalyticsSend));
        }

        private class Design3ScalingAnalyticsHelper
        {
            public bool OnScalingUpdate(ScalingUtils.ScalingModifier mod,
                                        ScalingUtils.ScalingPlatformType platf,
                                        ScalingUtils.ScalingStrategy strg,
                                        Vector2 scrRes,
                                        Vector2 refRes)
            {
                // The first call compares against default field values, so it almost always counts
                // as a change.
                if (lastScalingModifier == mod && lastScalingPlatform == platf &&
                    lastScalingStrategy == strg && lastScreenResolution == scrRes &&
                    lastReferenceResolution == refRes)
                {
                    return false;
                }

                lastScalingModifier = mod;
                lastScalingPlatform = platf;
                lastScalingStrategy = strg;
                lastScreenResolution = scrRes;
                lastReferenceResolution = refRes;

                return true;
            }

            public void SendLog()
            {
                // Pixels divided by DPI give inches, and times 25.4 give millimetres.
                Vector2 normalScreenRes = lastScreenResolution / Platform.Dpi * 25.4f;
                // Typed as object because it holds a float for the DPI strategy and a Vector2 for
                // Expand.
                object scalingSetting = lastScalingStrategy == ScalingUtils.ScalingStrategy.DPI ? ScalingConstants.DefaultDPIs[lastScalingPlatform] : ScalingConstants.DefaultResolutions[lastScalingPlatform];

                Log.Info("Design3 Scaling update:\n" +
                         "Screen: {ScreenSizePx}@{Dpi}DPI, approx. {ScreenSizeMm}mm\n" +
                         "Scaling platform {Platform}, scaling type {ScalingType} ({ScalingSetting})\n" +
                         "User modifier: {UserScalingModifier}, resulting reference res {ResultRefenceResolution}",
                         lastScreenResolution, Platform.Dpi, normalScreenRes, lastScalingPlatform, lastScalingStrategy,
                         scalingSetting, lastScalingModifier, lastReferenceResolution
                );
            }

            private ScalingUtils.ScalingModifier lastScalingModifier;
            private ScalingUtils.ScalingPlatformType lastScalingPlatform;
            private ScalingUtils.ScalingStrategy lastScalingStrategy;
            private Vector2 lastScreenResolution;
            private Vector2 lastReferenceResolution;
        }

        IEnumerator LateAnalyticsSend()
        {
            // SendLog reads the helper's values when it runs, not when the coroutine started.
            yield return new WaitForSeconds(5f);

            analyticsHelper.SendLog();
        }

        #endregion

        /// <summary>
        /// Old, and any value not listed, goes to the default legacy branch.
        /// </summary>
        public enum ScreenType
        {
            Old,
            BaseUpdateScreen,
            LoginScreen,
            RegisterScreen,
            Design3
        }
    }
}
