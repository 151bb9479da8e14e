/*
 * Chooses and applies Unity rendering settings in one of two modes: a five-step quality table
 * (levels 0–4, where a stored level of 5 means an automatic level driven by frame-rate
 * measurement), or a set of individually tunable debug settings. Awake does the setup: it captures
 * the startup frame-rate defaults, loads the saved quality level, subscribes to
 * GraphicsQualityChangedMessage and builds a QualityFpsMeasurer with FPS thresholds for the
 * platform. In automatic mode, each Update asks the measurer for a step up or down, keeps the
 * result between a minimal level and 4, and reapplies the table settings. Update also notifies the
 * UI screen stack when the screen size changes. Most setting changes go through ApplyQuality,
 * which dispatches on the mode and logs failures instead of throwing; the automatic loop and the
 * minimal-level clamp call ApplyNewQuality directly. Training, login, Apple TV and debug
 * unlimited-FPS calls adjust the floor, thresholds and frame-rate limits that this loop uses.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Iceland.MiniGui.Util;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Analytics;
using Sydenor.LottieLib;
using Sydenor.UI;
using Sydenor.UI.Menu.Settings;
using PeldaRia.Configurations;
using PeldaRia.Maths;
using PeldaRia.UI.Controller;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Sys.GraphicQuality {
    /// <summary>
    /// Scene component that owns the quality state. The first instance to run Awake becomes
    /// SharedInstance, and it receives quality changes from the settings UI through the event
    /// aggregator.
    /// </summary>
    public class GraphicsQualityController : MonoBehaviourWithLog, IHandle<GraphicsQualityChangedMessage>, IGraphicsQualityStatus {

        /// <summary>
        /// Returns the first instance that ran Awake; this is null before any instance has woken.
        /// </summary>
        public static GraphicsQualityController SharedInstance => instance;

        public enum QualityModeEnum {
            NewQuality,
            DebugQuality
        }

        /// <summary>
        /// Defaults to NewQuality, the first enum member, so Awake starts in table mode and no
        /// debug settings are applied until SetDebugQuality switches modes.
        /// </summary>
        private QualityModeEnum qualityMode;

        public QualityModeEnum QualityMode => qualityMode;

        /// <summary>
        /// Selected level. Values 0–4 are fixed table rows and 5 means automatic; every getter and
        /// ApplyNewQuality maps 5 to autoQualityLevel.
        /// </summary>
        private int qualityLevel = 5;
        /// <summary>
        /// The level before the most recent GraphicsQualityChangedMessage. Handle compares against
        /// it so that only real changes start or stop measuring.
        /// </summary>
        private int lastQualityLevel = 5;
        /// <summary>
        /// Level chosen by the automatic loop, kept within 0–4. It mirrors the manual level while a
        /// manual level is selected, so switching to auto starts from that level.
        /// </summary>
        private int autoQualityLevel = 3;

        public int QualityLevel => qualityLevel;

        public int AutoQualityLevel => autoQualityLevel;

        /// <summary>
        /// One entry per effective level 0–4, chosen once when the component is constructed. For
        /// example, a desktop build in auto mode at level 3 allows 100 rider models.
        /// </summary>
        private readonly int[] MaximumVisibleRiderModelsForQuality = Platform.IsDesktop ?
            new[] { 15, 25, 50, 100, 200 } :
            new[] { 15, 20, 30, 50, 80 };

        public int MaximumVisibleRiderModels {
            get {
                // The value 5 stands for auto, so the automatic level is used as the index; any
                // other stored value outside 0–4 would index past the array.
                var quality = qualityLevel == 5 ? autoQualityLevel : qualityLevel;
                return MaximumVisibleRiderModelsForQuality[quality];
            }
        }

        /// <summary>
        /// Indexed by effective level the same way as the rider table; for example, level 2 or 3
        /// gives a video quality cap of 2.
        /// </summary>
        private readonly int[] MaximumVideoQualityLevelForQuality = { 1, 1, 2, 2, 3 };

        public int MaximumVideoQualityLevel {
            get {
                var quality = qualityLevel == 5 ? autoQualityLevel : qualityLevel;
                return MaximumVideoQualityLevelForQuality[quality];
            }
        }

        //Debug settings
        private bool debugForceLargeResolutionEnabled = true;

        /// <summary>
        /// Like every debug setter below, this ignores unchanged values and reapplies settings only
        /// in DebugQuality mode. In NewQuality mode the value is kept and takes effect when debug
        /// mode is next entered.
        /// </summary>
        public bool DebugForceLargeResolutionEnabled {
            get => debugForceLargeResolutionEnabled;
            set {
                if (value == debugForceLargeResolutionEnabled) return;
                debugForceLargeResolutionEnabled = value;
                if (qualityMode == QualityModeEnum.DebugQuality) {
                    ApplyQuality();
                }
            }
        }

        /// <summary>
        /// Display labels, parallel to debugResolutionValues: the same index selects the label and
        /// the width in pixels.
        /// </summary>
        private readonly string[] debugResolutionItems =
        {
            "1024",
            "1440",
            "1920",
            "2560"
        };

        public string[] DebugResolutionItems => debugResolutionItems;

        private readonly int[] debugResolutionValues =
        {
            1024,
            1440,
            1920,
            2560
        };

        private int debugResolutionIndex;

        /// <summary>
        /// Index into debugResolutionValues; it is not range-checked here, so an out-of-range index
        /// fails inside ApplyQuality and is only logged.
        /// </summary>
        public int DebugResolutionIndex {
            get => debugResolutionIndex;
            set {
                if (value == debugResolutionIndex) return;
                debugResolutionIndex = value;
                if (qualityMode == QualityModeEnum.DebugQuality) {
                    ApplyQuality();
                }
            }
        }

        /// <summary>
        /// Size computed by the most recent debug resolution request, recorded even when
        /// SetResolution declined to change the screen.
        /// </summary>
        public Vector2Int LastResolutionAttempt { get; private set; }

        /// <summary>
        /// Explanation returned by GraphicsQualityUtils alongside LastResolutionAttempt, for
        /// display next to it.
        /// </summary>
        public string LastResolutionAttemptReason { get; private set; }

        /// <summary>
        /// Labels for Unity's masterTextureLimit: index 0 keeps full-size textures, 1 drops one mip
        /// level (half), 2 drops two (quarter).
        /// </summary>
        private readonly string[] debugTextureQualityItems =
        {
            "Full",
            "Half",
            "Quarter",
        };

        public string[] DebugTextureQualityItems => debugTextureQualityItems;

        private int debugTextureQualityIndex;

        /// <summary>
        /// The index is written to masterTextureLimit as it is, so it doubles as the mip levels to
        /// skip.
        /// </summary>
        public int DebugTextureQualityIndex {
            get => debugTextureQualityIndex;
            set {
                if (value == debugTextureQualityIndex) return;
                debugTextureQualityIndex = value;
                if (qualityMode == QualityModeEnum.DebugQuality) {
                    ApplyQuality();
                }
            }
        }

        /// <summary>
        /// Labels for the seven cases in ApplyDebugShadowsQuality; tier 0 turns shadows off.
        /// </summary>
        private readonly string[] debugShadowsQualityItems =
        {
            "Tier 0",
            "Tier 1",
            "Tier 2",
            "Tier 3",
            "Tier 4",
            "Tier 5",
            "Tier 6",
        };

        public string[] DebugShadowsQualityItems => debugShadowsQualityItems;

        private int debugShadowsQualityIndex;

        public int DebugShadowsQualityIndex {
            get => debugShadowsQualityIndex;
            set {
                if (value == debugShadowsQualityIndex) return;
                debugShadowsQualityIndex = value;
                if (qualityMode == QualityModeEnum.DebugQuality) {
                    ApplyQuality();
                }
            }
        }

        /// <summary>
        /// Labels parallel to debugLodBiasValues, index for index.
        /// </summary>
        private readonly string[] debugLodBiasItems =
        {
            "0.25",
            "0.375",
            "0.5",
            "0.75",
            "1",
            "1.5",
            "2",
            "3",
            "4"
        };

        public string[] DebugLodBiasItems => debugLodBiasItems;

        /// <summary>
        /// LOD bias multipliers; values above 1 keep higher-detail LODs at greater distances,
        /// values below 1 switch to lower detail sooner.
        /// </summary>
        private readonly float[] debugLodBiasValues =
        {
            0.25f,
            0.375f,
            0.5f,
            0.75f,
            1f,
            1.5f,
            2f,
            3f,
            4f
        };

        private int debugLodBiasIndex;

        public int DebugLodBiasIndex {
            get => debugLodBiasIndex;
            set {
                if (value == debugLodBiasIndex) return;
                debugLodBiasIndex = value;
                if (qualityMode == QualityModeEnum.DebugQuality) {
                    ApplyQuality();
                }
            }
        }

        /// <summary>
        /// Labels parallel to debugAntialiasingValues: the index is stored, and the value array
        /// gives the MSAA sample count.
        /// </summary>
        private readonly string[] debugAntialiasingItems =
        {
            "Off",
            "2x",
            "4x",
            "8x"
        };

        public string[] DebugAntialiasingItems => debugAntialiasingItems;

        /// <summary>
        /// MSAA sample counts written to QualitySettings.antiAliasing; 0 turns multisampling off.
        /// </summary>
        private readonly int[] debugAntialiasingValues =
        {
            0,
            2,
            4,
            8
        };

        private int debugAntialiasingIndex;

        public int DebugAntialiasingIndex {
            get => debugAntialiasingIndex;
            set {
                if (value == debugAntialiasingIndex) return;
                debugAntialiasingIndex = value;
                if (qualityMode == QualityModeEnum.DebugQuality) {
                    ApplyQuality();
                }
            }
        }

        private bool debugIsVsyncEnabled;

        public bool DebugIsVsyncEnabled {
            get => debugIsVsyncEnabled;
            set {
                if (value == debugIsVsyncEnabled) return;
                debugIsVsyncEnabled = value;
                if (qualityMode == QualityModeEnum.DebugQuality) {
                    ApplyQuality();
                }
            }
        }

        private bool debugIsAnisotropicEnabled;

        public bool DebugIsAnisotropicEnabled {
            get => debugIsAnisotropicEnabled;
            set {
                if (value == debugIsAnisotropicEnabled) return;
                debugIsAnisotropicEnabled = value;
                if (qualityMode == QualityModeEnum.DebugQuality) {
                    ApplyQuality();
                }
            }
        }

        /// <summary>
        /// Set once by the first SaveOriginalValues call, so later debug applications do not
        /// overwrite the captured values with debug ones.
        /// </summary>
        private bool originalValuesSaved;
        private int originalTextureQualityValue;
        private float originalLodBiasValue;
        private int originalAntialiasingValue;
        private int originalVsyncValue;
        private AnisotropicFiltering originalAnisotropicValue;

        //New auto quality
        private IEventAggregator messenger;
        private AppSettingsManager appSettingsManager;
        /// <summary>
        /// Created at the end of Awake; every method that uses it assumes Awake has run.
        /// </summary>
        private QualityFpsMeasurer qualityFpsMeasurer;

        private static GraphicsQualityController instance;

        private bool isDebug;
        private bool autoQualityAnalyzingEnabled;
        private int autoQualityChangeCount;
        /// <summary>
        /// Seconds spent at each automatic level 0–4 while analysis is enabled and not paused;
        /// StartAnalyzingAutoQuality zeroes it.
        /// </summary>
        private double[] autoQualityDurations = new double[5];
        /// <summary>
        /// Seconds at the current automatic level without the measurer asking for a change; reset
        /// on every change or clamp.
        /// </summary>
        private float currentQualityDuration;

        /// <summary>
        /// A level left by a step down within this many seconds of being reached counts as a short
        /// stay, and its check interval doubles.
        /// </summary>
        private const float TimeToBeConsideredBadExperience = 40;
        /// <summary>
        /// Interval per automatic level, passed to RestartMeasuring when that level is left.
        /// Entries for levels 0–3 grow by doubling; the level 4 entry is 36000 and EndTraining
        /// never resets it.
        /// </summary>
        private float[] checkIntervals = { 30, 30, 30, 30, 36000 };
        /// <summary>
        /// Floor for the automatic level: 3 by default, 0 during training.
        /// </summary>
        private int minimalQualityLevel = DefaultMinimalQualityLevel;

        public int AutoQualityChangeCount => autoQualityChangeCount;
        public double[] AutoQualityDurations => autoQualityDurations;
        public bool IsAutoQualityAnalyticsPaused { get; set; }

        private int lastScreenWidth;
        private int lastScreenHeight;
        private int defaultTargetFrameRate;
        private int defaultVSyncCount;
        /// <summary>
        /// Startup frame-rate and VSync values saved by SetUnlimitedFps; non-null only while
        /// unlimited mode is on.
        /// </summary>
        private int? targetFrameRate;
        private int? vSyncCount;

        /// <summary>
        /// Refresh rate rounded to whole hertz; for example, a 59.94 Hz display reports 60.
        /// </summary>
        private int DisplayFps => VTMath.RoundToInt(Screen.currentResolution.refreshRateRatio.value);

        private const int DefaultMinimalQualityLevel = 3;

        /// <summary>
        /// While true, ApplyNewQuality leaves vSyncCount at 0 instead of forcing 1.
        /// </summary>
        private bool UnlimitedFpsMode => targetFrameRate != null || vSyncCount != null;

        /// <summary>
        /// The startup target frame rate and VSync count are read before InitEditorQualityAndFps
        /// changes them, so Set60FpsForAppleTV(false) restores the value from before the editor
        /// override. ResetDebugSettingsToDefault applies nothing here, because the mode is still
        /// NewQuality.
        /// </summary>
        private void Awake() {
            if (instance == null) instance = this;
            isDebug = BuildConfig.GetInstance().IsDebug;
            messenger = IoC.Get<IEventAggregator>();
            appSettingsManager = IoC.Get<AppSettingsManager>();
            defaultTargetFrameRate = Application.targetFrameRate;
            defaultVSyncCount = QualitySettings.vSyncCount;
            log.Info("Display refresh rate: {0}, default target frame rate: {1}, default VSync count: {2}", DisplayFps, defaultTargetFrameRate, defaultVSyncCount);
            InitEditorQualityAndFps();
            ResetDebugSettingsToDefault();
            InitialQualityLevelCheck();
            messenger.SubscribeBeginOnUIThread(this);
            float qualityIncreaseHighFps, qualityIncreaseLowFps, qualityDecreaseLowFps, fastQualityIncreaseHighFps, fastQualityIncreaseLowFps, fastQualityDecreaseLowFps;
            // Thresholds passed to the measurer, in FPS: Apple TV depends on the display rate,
            // mobile targets about 30 and other platforms about 60.
            if (Platform.IsTvOs) {
                GetDefaultThresholdForAppleTV(
                    out qualityIncreaseHighFps,
                    out qualityIncreaseLowFps,
                    out qualityDecreaseLowFps,
                    out fastQualityIncreaseHighFps,
                    out fastQualityIncreaseLowFps,
                    out fastQualityDecreaseLowFps);
            }
            else if (Platform.IsMobile) {
                qualityIncreaseHighFps = 28;
                qualityIncreaseLowFps = 26;
                qualityDecreaseLowFps = 26;
                fastQualityIncreaseHighFps = 29.5f;
                fastQualityIncreaseLowFps = 28;
                fastQualityDecreaseLowFps = 18;
            }
            else {
                qualityIncreaseHighFps = 58;
                qualityIncreaseLowFps = 50;
                qualityDecreaseLowFps = 30;
                fastQualityIncreaseHighFps = 59.5f;
                fastQualityIncreaseLowFps = 55;
                fastQualityDecreaseLowFps = 20;
            }
            qualityFpsMeasurer = new QualityFpsMeasurer(
                qualityIncreaseHighFps,
                qualityIncreaseLowFps,
                qualityDecreaseLowFps,
                fastQualityIncreaseHighFps,
                fastQualityIncreaseLowFps,
                fastQualityDecreaseLowFps
            );
            // Seeds the size comparison so the first Update does not report a screen change.
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
        }

        /// <summary>
        /// Restarts the measurement and reloads the saved level, which may have changed for the
        /// user who just logged in.
        /// </summary>
        public void OnUserLoggedIn() {
            qualityFpsMeasurer.RestartMeasuring();
            InitialQualityLevelCheck();
        }

        /// <summary>
        /// Lowers the automatic floor to 0 so the loop can go down to the lowest table level during
        /// training; this never raises the current level.
        /// </summary>
        public void StartTraining() {
            SetMinimalLevel(0);
        }

        /// <summary>
        /// Resets the intervals for levels 0–3 that doubled during the session, then restores the
        /// floor of 3, which raises the automatic level right away if it dropped below 3.
        /// </summary>
        public void EndTraining() {
            for (int i = 0; i < checkIntervals.Length - 1; i++) {
                checkIntervals[i] = 30;
            }
            qualityFpsMeasurer.RequestIncreaseTimeReset();
            SetMinimalLevel(DefaultMinimalQualityLevel);
        }

        /// <summary>
        /// Only has an effect in debug builds. Repeated calls with true keep the first saved
        /// values, so turning the mode off always restores the frame rate and VSync from before the
        /// first call.
        /// </summary>
        public void SetUnlimitedFps(bool value) {
            if (!isDebug) {
                return;
            }
            if (value) {
                if (!targetFrameRate.HasValue) {
                    targetFrameRate = Application.targetFrameRate;
                }
                if (!vSyncCount.HasValue) {
                    vSyncCount = QualitySettings.vSyncCount;
                }
                log.Info("Setting unlimited frame rate.");
                if (Platform.IsDesktop) {
                    Application.targetFrameRate = -1;
                }
                else if (Platform.IsMobile || Platform.IsTvOs) {
                    // Note: for -1 and 144 frame rate, Unity settles on 120 (which has no effect for higher displays rates)
                    // For the highest fps display the app has with 120 is iPad M1 65Hz display, setting it to 65 ensures that
                    // highest possible FPS even for those devices.
                    Application.targetFrameRate = DisplayFps;
                }
                // Unity ignores targetFrameRate while vSyncCount is above 0, so VSync has to be
                // off for the new limit to apply.
                QualitySettings.vSyncCount = 0;
            }
            else {
                // Each saved value is restored and then cleared, which turns UnlimitedFpsMode off
                // again.
                if (targetFrameRate.HasValue) {
                    log.Info("Setting original frame rate.");
                    Application.targetFrameRate = targetFrameRate.Value;
                    targetFrameRate = null;
                }
                if (vSyncCount.HasValue) {
                    QualitySettings.vSyncCount = vSyncCount.Value;
                    vSyncCount = null;
                }
            }
        }

        /// <summary>
        /// No effect outside tvOS. Passing false restores the startup frame rate and the
        /// display-rate defaults; passing true targets the display's own rate and uses stricter
        /// thresholds.
        /// </summary>
        public void Set60FpsForAppleTV(bool value) {
            if (!Platform.IsTvOs) {
                return;
            }
            if (!value) {
                Application.targetFrameRate = defaultTargetFrameRate;
                GetDefaultThresholdForAppleTV(
                    out var qualityIncreaseHighFps,
                    out var qualityIncreaseLowFps,
                    out var qualityDecreaseLowFps,
                    out var fastQualityIncreaseHighFps,
                    out var fastQualityIncreaseLowFps,
                    out var fastQualityDecreaseLowFps
                );
                qualityFpsMeasurer.SetThresholds(
                    qualityIncreaseHighFps,
                    qualityIncreaseLowFps,
                    qualityDecreaseLowFps,
                    fastQualityIncreaseHighFps,
                    fastQualityIncreaseLowFps,
                    fastQualityDecreaseLowFps
                );
                log.Info($"Restoring default target frame rate ({defaultTargetFrameRate}) for Apple TV.");
                return;
            }

            int fps = DisplayFps;
            Application.targetFrameRate = fps;
            log.Info($"Setting {fps} FPS for Apple TV.");
            // On a 50 Hz display the thresholds are scaled to 50 FPS; the second argument takes
            // the value of TimeToBeConsideredBadExperience, which is 40.
            if (fps == 50) {
                qualityFpsMeasurer.SetThresholds(
                    48,
                    TimeToBeConsideredBadExperience,
                    30,
                    49.5f,
                    45,
                    20
                );
            }
            else {
                qualityFpsMeasurer.SetThresholds(
                    58,
                    50,
                    30,
                    59.5f,
                    55,
                    20
                );
            }
        }

        /// <summary>
        /// Apple TV defaults aim at about half the display rate: a 50 Hz display gets thresholds
        /// around 24 FPS, and any other rate gets thresholds around 29 FPS.
        /// </summary>
        private void GetDefaultThresholdForAppleTV(out float qualityIncreaseHighFps,
            out float qualityIncreaseLowFps, out float qualityDecreaseLowFps, out float fastQualityIncreaseHighFps,
            out float fastQualityIncreaseLowFps, out float fastQualityDecreaseLowFps) {
            switch (DisplayFps) {
                case 50:
                    qualityIncreaseHighFps = 24;
                    qualityIncreaseLowFps = 22;
                    qualityDecreaseLowFps = 22;
                    fastQualityIncreaseHighFps = 24.5f;
                    fastQualityIncreaseLowFps = 23;
                    fastQualityDecreaseLowFps = 18;
                    break;
                default:
                    qualityIncreaseHighFps = 29;
                    qualityIncreaseLowFps = 27;
                    qualityDecreaseLowFps = 27;
                    fastQualityIncreaseHighFps = 29.5f;
                    fastQualityIncreaseLowFps = 28;
                    fastQualityDecreaseLowFps = 18;
                    break;
            }
        }

        /// <summary>
        /// Setting the floor never lowers autoQualityLevel; it only raises it when the current
        /// level is below the new floor.
        /// </summary>
        private void SetMinimalLevel(int level) {
            minimalQualityLevel = level;
            ApplyMinimalLevel();
        }

        /// <summary>
        /// Calls ApplyNewQuality directly. With a manual level selected, ApplyNewQuality still uses
        /// qualityLevel, so the raised automatic level only takes effect once auto mode is chosen
        /// again. Example: auto level 1 and floor 3 gives level 3 and a reapply.
        /// </summary>
        private void ApplyMinimalLevel() {
            if (autoQualityLevel < minimalQualityLevel) {
                autoQualityLevel = minimalQualityLevel;
                currentQualityDuration = 0;
                ApplyNewQuality();
            }
        }

        /// <summary>
        /// Passing true lets SetResolution proceed on a desktop window that is not yet fullscreen,
        /// and the request switches it to fullscreen.
        /// </summary>
        public void ForceFullScreen(bool fullScreen) {
            ApplyQuality(fullScreen);
        }

        private void OnDestroy() {
            messenger.Unsubscribe(this);
        }

        /// <summary>
        /// Analytics time is added before the measurement, so each frame counts toward the level it
        /// was rendered at.
        /// </summary>
        private void Update() {
            if (qualityMode == QualityModeEnum.NewQuality && qualityLevel == 5) {
                if (autoQualityAnalyzingEnabled && !IsAutoQualityAnalyticsPaused) {
                    autoQualityDurations[autoQualityLevel] += Time.deltaTime;
                }

                int qualityChange = qualityFpsMeasurer.MeasureNextFrame();
                if (qualityChange != 0) {
                    int newQuality = autoQualityLevel + qualityChange;
                    // A step that would leave the range from the floor to 4 is ignored, and the
                    // current level stays.
                    if (newQuality >= minimalQualityLevel && newQuality <= 4) {
                        if (autoQualityAnalyzingEnabled && !IsAutoQualityAnalyticsPaused) {
                            autoQualityChangeCount++;
                        }

                        // Only steps down adjust the interval of the level being left. Example: at
                        // level 3 for 20 s, a drop doubles checkIntervals[3] from 30 to 60. After
                        // 50 s at level 3, checkIntervals[3] goes back to 30.
                        if (newQuality < autoQualityLevel) {
                            if (currentQualityDuration <= TimeToBeConsideredBadExperience) {
                                checkIntervals[autoQualityLevel] *= 2;
                            }
                            else {
                                checkIntervals[autoQualityLevel] = 30;
                            }
                        }

                        currentQualityDuration = 0;
                        // This runs before the assignment on the next line, so the interval passed
                        // belongs to the level being left, not the new one.
                        qualityFpsMeasurer.RestartMeasuring(checkIntervals[autoQualityLevel]);
                        autoQualityLevel = newQuality;
                        ApplyNewQuality();
                    }
                }
                else {
                    currentQualityDuration += Time.deltaTime;
                }
            }

            if (CheckScreenResolutionChanged()) {
                UpdateCanvasScaler();
            }
        }

        /// <summary>
        /// In NewQuality mode this records the chosen level and starts or stops measuring on a
        /// switch between auto and manual. ApplyQuality then runs in either mode, including when
        /// the level did not change.
        /// </summary>
        void IHandle<GraphicsQualityChangedMessage>.Handle(GraphicsQualityChangedMessage message) {
            if (qualityMode == QualityModeEnum.NewQuality) {
                qualityLevel = message.GraphicsQuality;
                if (qualityLevel != lastQualityLevel) {
                    if (qualityLevel == 5) {
                        // Starts auto from the previously selected manual level. Example:
                        // switching from manual 2 with the default floor gives 2, and
                        // ApplyMinimalLevel then raises it to 3.
                        autoQualityLevel = lastQualityLevel;
                        qualityFpsMeasurer.StartMeasuring();
                        ApplyMinimalLevel();
                    }
                    else {
                        autoQualityLevel = qualityLevel;
                        qualityFpsMeasurer.StopMeasuring();
                    }
                    lastQualityLevel = qualityLevel;
                }
            }

            ApplyQuality();
        }

        /// <summary>
        /// A stored value of -1 marks a level that was never chosen. It becomes auto at level 3 and
        /// is saved so later loads find a real level.
        /// </summary>
        private void InitialQualityLevelCheck() {
            qualityLevel = appSettingsManager.Load().GraphicsQualityNew;
            if (qualityLevel == -1) {
                lastQualityLevel = qualityLevel = 5;
                autoQualityLevel = 3;
                appSettingsManager.Save(s => s.GraphicsQualityNew = qualityLevel);
            }
        }

        /// <summary>
        /// Enables analytics and zeroes the change count and the per-level durations, so each
        /// session reports only its own time.
        /// </summary>
        public void StartAnalyzingAutoQuality() {
            autoQualityAnalyzingEnabled = true;
            IsAutoQualityAnalyticsPaused = false;
            autoQualityChangeCount = 0;
            for (int i = 0; i < autoQualityDurations.Length; i++) {
                autoQualityDurations[i] = 0;
            }
        }

        public void StopAnalyzingAutoQuality() {
            autoQualityAnalyzingEnabled = false;
            IsAutoQualityAnalyticsPaused = false;
        }

        /// <summary>
        /// True only when analysis is on and at least one level has accumulated time; just after
        /// StartAnalyzingAutoQuality, every entry is zero and this returns false.
        /// </summary>
        public bool HasAutoQualityAnalyzedData() {
            if (!autoQualityAnalyzingEnabled) {
                return false;
            }

            for (int i = 0; i < autoQualityDurations.Length; i++) {
                if (autoQualityDurations[i] != 0) {
                    return true;
                }
            }

            return false;
        }

        #region debug quality stuff

        /// <summary>
        /// Reapplies only on an actual mode change. Leaving debug mode reapplies the table
        /// settings, which set antialiasing, LOD bias, anisotropic filtering, shadows and
        /// resolution again.
        /// </summary>
        public void SetDebugQuality(bool debugQuality) {
            if (debugQuality) {
                if (qualityMode != QualityModeEnum.DebugQuality) {
                    qualityMode = QualityModeEnum.DebugQuality;
                    ApplyQuality();
                }
            }
            else {
                if (qualityMode == QualityModeEnum.DebugQuality) {
                    qualityMode = QualityModeEnum.NewQuality;
                    ApplyQuality();
                }
            }
        }

        public void ToggleDebugQuality() {
            if (qualityMode == QualityModeEnum.DebugQuality) {
                SetDebugQuality(false);
            }
            else {
                SetDebugQuality(true);
            }
        }

        /// <summary>
        /// Writes the fields directly instead of through the setters, so the seven assignments
        /// cause at most one ApplyQuality at the end. The defaults are a width of 1920, full
        /// textures, shadow tier 6, LOD bias 0.5 and 2x MSAA.
        /// </summary>
        private void ResetDebugSettingsToDefault() {
            // Values are "real" values, not indexes, where values are 1024, 1440, 1920, 2560
            debugResolutionIndex = 2;
            // Values are "real", 0 = 100%, 1 = 50%, 2 = 25%
            debugTextureQualityIndex = 0;
            // Values are "real" index values, starting with 0 for off.
            debugShadowsQualityIndex = 6;
            // Values are "real", 0.25, 0.375, 0.5, 0.75, 1, 1.5, 2, 3, 4
            debugLodBiasIndex = 2;
            // Values are not real, but indexes. Attributes are 0 = off, 1 = 2x, 2 = 4x, 3 = 8x
            debugAntialiasingIndex = 1;
            // Values are real. Attributes are 0 (false), and 1 (true)
            debugIsVsyncEnabled = false;
            // Values are real. Attributes are 0 (false), and 1 (true)
            debugIsAnisotropicEnabled = true;

            if (qualityMode == QualityModeEnum.DebugQuality) {
                ApplyQuality();
            }
        }

        /// <summary>
        /// Exceptions from either path, such as an out-of-range level or shadow index, are logged
        /// as warnings and not rethrown, so settings applied before the failure stay in effect.
        /// </summary>
        private void ApplyQuality(bool? fullScreen = null) {
            if (log.IsDebugEnabled && AppConfig.DebugLog.DebugVideoMonitoring) {
                log.Debug("Applying quality: {QualityMode} ", qualityMode);
            }
            try {
                switch (qualityMode) {
                    case QualityModeEnum.NewQuality:
                        ApplyNewQuality(fullScreen);
                        break;
                    case QualityModeEnum.DebugQuality:
                        ApplyDebugQuality(fullScreen);
                        break;
                }
            }
            catch (Exception e) {
                log.Warn(e, "Quality settings: {QualityMode} failed", qualityMode);
            }
        }

        /// <summary>
        /// Settings shared by all levels come first, and then the level switch overrides shadows,
        /// LOD bias and antialiasing. Level 4 on desktop also replaces the cascade split set above.
        /// </summary>
        private void ApplyNewQuality(bool? fullScreen = null) {
            bool isDesktop = Platform.IsDesktop;

            QualitySettings.skinWeights = SkinWeights.FourBones;
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
            if (!Platform.IsEditor && !UnlimitedFpsMode) {
                QualitySettings.vSyncCount = 1;
            }

            if (isDesktop) {
                QualitySettings.shadowCascades = 4;
                QualitySettings.shadowCascade4Split = new Vector3(0.10f, 0.25f, 0.50f);
            }
            else {
                QualitySettings.shadowCascades = 0;
                QualitySettings.shadowProjection = ShadowProjection.CloseFit;
            }

            int resolution;
            int antiAliasingValue;
            // The value 5 means auto, so the automatic level picks the row; stored values outside
            // 0–5 reach the default case and throw.
            int qualityLevelStatic = qualityLevel == 5 ? autoQualityLevel : qualityLevel;
            switch (qualityLevelStatic) {
                case 0:
                    resolution = 1024;
                    antiAliasingValue = 0;
                    QualitySettings.shadows = ShadowQuality.Disable;
                    QualitySettings.lodBias = 0.4f;
                    break;
                case 1:
                    resolution = 1440;
                    antiAliasingValue = 0;
                    QualitySettings.shadows = ShadowQuality.Disable;
                    QualitySettings.lodBias = 0.5f;
                    break;
                case 2:
                    resolution = 1920;
                    antiAliasingValue = 2;
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.High;
                    QualitySettings.lodBias = 0.75f;
                    QualitySettings.shadowDistance = isDesktop ? 50 : 25;
                    break;
                case 3:
                    resolution = Platform.IsAndroid ? 1920 : 2560;
                    antiAliasingValue = 2;
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = isDesktop ? ShadowResolution.VeryHigh : ShadowResolution.High;
                    QualitySettings.lodBias = 1;
                    QualitySettings.shadowDistance = isDesktop ? 90 : 32;
                    break;
                case 4:
                    resolution = Platform.IsAndroid ? 1920 : 2560;
                    antiAliasingValue = isDesktop ? 4 : 2;
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = isDesktop ? ShadowResolution.VeryHigh : ShadowResolution.High;
                    QualitySettings.lodBias = 1.5f;
                    QualitySettings.shadowDistance = isDesktop ? 120 : 32;
                    if (isDesktop) QualitySettings.shadowCascade4Split = new Vector3(0.085f, 0.22f, 0.445f);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Apple TV always uses a width of 2560 and 2x MSAA, whatever the level; shadows and
            // LOD bias still follow the level.
            if (Platform.IsTvOs) {
                resolution = 2560;
                antiAliasingValue = 2;
            }
            QualitySettings.antiAliasing = antiAliasingValue;
            var size = GraphicsQualityUtils.GetScreenResolutionFromWidth(resolution, false, out _);
            SetResolution(size.x, size.y, fullScreen);
        }

        /// <summary>
        /// Switches to Unity quality preset 3 first, because changing the preset resets the
        /// individual settings; the overrides after it would be lost if they ran earlier. On the
        /// first run, the original values are captured after that switch.
        /// </summary>
        private void ApplyDebugQuality(bool? fullScreen = null) {
            QualitySettings.SetQualityLevel(3, true);

            if (!originalValuesSaved) {
                SaveOriginalValues();
            }

            ApplyDebugResolution(fullScreen);
            ApplyDebugTextureQuality();
            ApplyDebugShadowsQuality();
            ApplyDebugLodBias();
            ApplyDebugAntialiasing();
            ApplyDebugVsync();
            ApplyDebugAnisotropic();
        }

        /// <summary>
        /// The final flag from debugForceLargeResolutionEnabled is passed to GraphicsQualityUtils
        /// with the chosen width. The returned size and reason are recorded for the debug display.
        /// </summary>
        private void ApplyDebugResolution(bool? fullScreen = null) {
            var size = GraphicsQualityUtils.GetScreenResolutionFromWidth(debugResolutionValues[debugResolutionIndex], debugForceLargeResolutionEnabled, out var reason);
            SetResolution(size.x, size.y, fullScreen);
            LastResolutionAttempt = size;
            LastResolutionAttemptReason = reason;
        }

        // Sets short side to lower value, and long side accordingly
        private void SetResolution(int width, int height, bool? fullScreen = null) {
            // A windowed desktop player keeps its size unless the caller explicitly asks for
            // fullscreen; the editor is never blocked.
            if (!Platform.IsEditor && Platform.IsDesktop && !Screen.fullScreen && fullScreen != true) {
                log.Warn("Couldn't set custom resolution, application not in fullscreen!");
                return;
            }

            // The larger dimension follows the current orientation. Example: a size of 1920×1080
            // on a portrait screen becomes 1080 wide by 1920 high.
            bool isLandscape = Screen.width >= Screen.height;
            int resolutionWidth = isLandscape ? Mathf.Max(width, height) : Mathf.Min(width, height);
            int resolutionHeight = isLandscape ? Mathf.Min(width, height) : Mathf.Max(width, height);
            // A null fullScreen keeps the current fullscreen state.
            Screen.SetResolution(resolutionWidth, resolutionHeight, fullScreen ?? Screen.fullScreen);
        }

        private void ApplyDebugTextureQuality() {
            QualitySettings.masterTextureLimit = debugTextureQualityIndex;
        }

        /// <summary>
        /// Tiers 1–6 all use four cascades, with rising resolution and distance. Tiers 4 and 6 use
        /// tighter splits than the others; any index outside 0–6 throws.
        /// </summary>
        private void ApplyDebugShadowsQuality() {
            switch (debugShadowsQualityIndex) {
                case 0: // 0 - off
                    QualitySettings.shadows = ShadowQuality.Disable;
                    break;
                case 1: // 1 - on, low resolution, 20 distance
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.Low;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowDistance = 20;
                    QualitySettings.shadowCascade4Split = GetShadowCascadesFromPercentages(new[] { 0.10f, 0.15f, 0.25f });
                    break;
                case 2: // 2 - on, medium resolution, 25 distance
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.Medium;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowDistance = 25;
                    QualitySettings.shadowCascade4Split = GetShadowCascadesFromPercentages(new[] { 0.10f, 0.15f, 0.25f });
                    break;
                case 3: // 3 - on, high resolution, 50 distance
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.High;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowDistance = 50;
                    QualitySettings.shadowCascade4Split = GetShadowCascadesFromPercentages(new[] { 0.10f, 0.15f, 0.25f });
                    break;
                case 4: // 4 - on, high resolution, 70 distance
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.High;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowDistance = 70;
                    QualitySettings.shadowCascade4Split = GetShadowCascadesFromPercentages(new[] { 0.085f, 0.135f, 0.225f });
                    break;
                case 5: // 5 - on, very high resolution, 90 distance
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowDistance = 90;
                    QualitySettings.shadowCascade4Split = GetShadowCascadesFromPercentages(new[] { 0.10f, 0.15f, 0.25f });
                    break;
                case 6: // 6 - on, very high resolution, 120 distance
                    QualitySettings.shadows = ShadowQuality.All;
                    QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
                    QualitySettings.shadowCascades = 4;
                    QualitySettings.shadowDistance = 120;
                    QualitySettings.shadowCascade4Split = GetShadowCascadesFromPercentages(new[] { 0.085f, 0.135f, 0.225f });
                    break;
                default:
                    throw new Exception("Invalid shadows quality index.");
            }
        }

        /// <summary>
        /// Each percentage is a share of the distance left after the previous splits, and the
        /// results add up into cumulative endpoints. Example: {0.10, 0.15, 0.25} gives 0.10, then
        /// 0.10 + 0.15 × 0.9 = 0.235, then 0.235 + 0.25 × 0.765 = 0.42625.
        /// </summary>
        private Vector3 GetShadowCascadesFromPercentages(float[] percentages) {
            if (percentages.Length != 3) {
                throw new Exception("You must provide exactly 3 percentages for the shadow cascade splits.");
            }

            var remainingPercentage = 1f;
            var cascadeEndpoints = Vector3.zero;
            for (int i = 0; i < 3; i++) {
                var percentage = percentages[i] * remainingPercentage;
                remainingPercentage -= percentage;
                cascadeEndpoints[i] = i == 0 ? percentage : cascadeEndpoints[i - 1] + percentage;
            }
            return cascadeEndpoints;
        }

        private void ApplyDebugLodBias() {
            QualitySettings.lodBias = debugLodBiasValues[debugLodBiasIndex];
        }

        private void ApplyDebugAntialiasing() {
            QualitySettings.antiAliasing = debugAntialiasingValues[debugAntialiasingIndex];
        }

        /// <summary>
        /// Turning VSync off here lets Application.targetFrameRate govern the frame rate instead.
        /// </summary>
        private void ApplyDebugVsync() {
            QualitySettings.vSyncCount = debugIsVsyncEnabled ? 1 : 0;
        }

        private void ApplyDebugAnisotropic() {
            QualitySettings.anisotropicFiltering = debugIsAnisotropicEnabled ? AnisotropicFiltering.ForceEnable : AnisotropicFiltering.Disable;
        }

        /// <summary>
        /// Captures only texture limit, LOD bias, MSAA, VSync and anisotropic filtering; resolution
        /// and shadow settings are not part of the snapshot.
        /// </summary>
        private void SaveOriginalValues() {
            originalTextureQualityValue = QualitySettings.masterTextureLimit;
            originalLodBiasValue = QualitySettings.lodBias;
            originalAntialiasingValue = QualitySettings.antiAliasing;
            originalVsyncValue = QualitySettings.vSyncCount;
            originalAnisotropicValue = QualitySettings.anisotropicFiltering;

            originalValuesSaved = true;
        }

        /// <summary>
        /// Writes back the five values captured by SaveOriginalValues; it gives meaningful values
        /// only after that method has run.
        /// </summary>
        private void RestoreOriginalValues() {
            QualitySettings.masterTextureLimit = originalTextureQualityValue;
            QualitySettings.lodBias = originalLodBiasValue;
            QualitySettings.antiAliasing = originalAntialiasingValue;
            QualitySettings.vSyncCount = originalVsyncValue;
            QualitySettings.anisotropicFiltering = originalAnisotropicValue;
        }
        #endregion

        #region Screen check

        /// <summary>
        /// Returns true once per size change and stores the new size, so the canvas scaler is
        /// notified only on the frame the change is seen.
        /// </summary>
        private bool CheckScreenResolutionChanged() {
            if (Screen.width == lastScreenWidth && Screen.height == lastScreenHeight) return false;

            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
            return true;
        }

        #endregion

        /// <summary>
        /// In the editor, VSync is off so the configured frame rate applies; a configured value of
        /// 0 or less becomes -1, which leaves the frame rate uncapped.
        /// </summary>
        private void InitEditorQualityAndFps() {
            if (Platform.IsEditor) {
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = AppConfig.EditorFps > 0 ? AppConfig.EditorFps : -1;
            }
        }

        /// <summary>
        /// Tells the UI screen stack to recompute its scaling after the screen size changed.
        /// </summary>
        private void UpdateCanvasScaler() {
            UIController.Instance.ScreenStack.ScalingSettingsChanged();
        }
    }
}
