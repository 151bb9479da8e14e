using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Scaling;
using Sydenor.UI.Sys.Sounds;
using Sydenor.UI.Sys.Video;
using Sydenor.UI.Training.Drafting;
using Sydenor.UI.Utils;
using Sydenor.Backend.Translation;
using Sydenor.UI.Menu;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;

namespace Sydenor.UI.Menu.Settings {

  public class SettingsViewController : global::PeldaRia.UI.Controller.ViewController {

    private AppSettingsManager appSettingsManager;
    private IUserSettingsManager userSettingsManager;
    private DeviceSetManager deviceSetManager;
    private IFeatureManager featureManager;
    private RouteVideoManager videoManager;
    private TrainingManager trainingManager;
    private IVideoPlayerFactory videoPlayerFactory;
    private int[] videoPlayerPreferenceItems = new []{-1, -1, -1, -1};
    /// <summary>
    /// Filled in Initialize(AppSettingsData). Dropdown index i maps to videoQualities[i]; when the
    /// auto entry is shown, its index is videoQualities.Length.
    /// </summary>
    private int[] videoQualities;
    private string[] languages;
    /// <summary>
    /// Becomes true only at the end of Initialize(UserSettingsDataLocal). ShowUpdateLanguageDialog
    /// uses it to ignore the selection event raised while the language dropdown is first filled.
    /// </summary>
    private bool isInitialized = false;
    SettingsViewBase view;
    I18n i18n;
    public bool IsInitialized => isInitialized;
    /// <summary>
    /// Invoked once at the end of Start, after both Initialize calls, so any subscriber sees a
    /// fully populated view.
    /// </summary>
    public System.Action NavigationInit;

    public SettingsScreenController ScreenController { get; set; }

    /// <summary>
    /// SupportedLanguages and SupportedLanguagesLong are read by the same index: the dropdown shows
    /// the long names, but the short code at that index is what gets stored.
    /// </summary>
    public string[] SupportedLanguages => I18n.Instance.SupportedLangs;
    public string[] SupportedLanguagesLong => I18n.Instance.SupportedLangLongs.ToArray();
    public bool CanChangeBikeSource => featureManager.CanChangeBikeSource();
    public bool CanUseSimulators => featureManager.CanUseSimulators();
    public bool CanShowRouteHash => featureManager.CanShowRouteHash();
    public bool CanShowDebugViews => featureManager.CanShowDebugViews();
    /// <summary>
    /// Decides whether the video dropdown gets an extra trailing auto entry, which changes how
    /// UpdateVideoQuality reads its index.
    /// </summary>
    public bool CanShowVideoAutoQuality =>
      FFmpegHelperApp.IsFFmpegSupported &&
      featureManager.HasFlag(FeatureFlag.AdaptiveVideoResolution) &&
      featureManager.HasFlag(FeatureFlag.SXPlayer);
    public bool CanShowVideoHWAcceleration =>
      FFmpegHelperApp.IsFFmpegSupported &&
      featureManager.HasFlag(FeatureFlag.SXPlayer);
    public bool CanShowAutomaticSnapshotSettings =>
      featureManager.HasFlag(FeatureFlag.AutomaticSnapshots);    
    /// <summary>
    /// Each scale factor becomes a percent label, e.g. 1.5 becomes "150%".
    /// </summary>
    public string[] UIScaleItems => UserSettingsDataLocal.UiScaleValues.Select(f => (f * 100).ToString() + "%").ToArray();
    /// <summary>
    /// The getter yields -1 when the stored UIScale is not one of UiScaleValues. The setter indexes
    /// the array directly, so it needs a valid index; it saves and then announces the change.
    /// </summary>
    public int UiScaleIndex {
      get => System.Array.IndexOf(UserSettingsDataLocal.UiScaleValues, userSettingsManager.GetLocalSettings().UIScale);
      set {
        userSettingsManager.SaveLocalSettings(s => s.UIScale = UserSettingsDataLocal.UiScaleValues[value]);
        messenger.PublishOnUIThread(new UIScaleChangedMessage());
      }
    }

    /// <summary>
    /// Unity runs Awake before Start, so every service below is ready when Start reads the
    /// settings.
    /// </summary>
    protected override void Awake() {
      base.Awake();

      appSettingsManager = IoC.Get<AppSettingsManager>();
      userSettingsManager = IoC.Get<IUserSettingsManager>();
      deviceSetManager = IoC.Get<DeviceSetManager>();
      i18n = I18n.Instance;
      featureManager = IoC.Get<IFeatureManager>();
      videoPlayerFactory = IoC.Get<IVideoPlayerFactory>();
      videoManager = IoC.Get<RouteVideoManager>();
      trainingManager = IoC.Get<TrainingManager>();
    }

    /// <summary>
    /// The view must be fetched before either Initialize call writes into it. App settings are
    /// applied first; the user-settings pass runs second because it ends by setting isInitialized.
    /// </summary>
    protected override void Start() {
      base.Start();
      view = GetComponent<SettingsViewBase>();
      Initialize(appSettingsManager.Load());
      Initialize(userSettingsManager.GetLocalSettings());
      NavigationInit?.Invoke();
    }

    private void Initialize(AppSettingsData settings) {
      SetSelectedLanguage(settings);

      // Must be filled before GetVideoQualityItems, which builds its labels from this array.
      videoQualities = RouteVideoSetData.StreamingQualities(false);

      var hasVideoAutoQuality = CanShowVideoAutoQuality;
      var videoQualityItems = GetVideoQualityItems(hasVideoAutoQuality);
      view.SetVideoQualityItems(videoQualityItems);
      int videoQuality = settings.VideoQuality;
      int videoQualityIndex = System.Array.IndexOf(videoQualities, videoQuality);
      // A stored quality that is not in the list falls back to the second entry.
      if (videoQualityIndex == -1)
        videoQualityIndex = 1;
      // Auto wins over the numeric quality: with three qualities there are four items, so index 3
      // (the auto entry) is selected.
      if (hasVideoAutoQuality && settings.VideoAutoQuality)
        videoQualityIndex = videoQualityItems.Length - 1;
      view.SetVideoQualitySelectedItem(videoQualityIndex);

      view.SetVideoHWAcceleration(settings.VideoHWAcceleration);

      // Labels come from the enum names in declaration order. The selection below casts the stored
      // modifier to int, so the enum values are taken to run 0, 1, 2… in that same order.
      var scalingItems = Enum.GetNames(typeof(ScalingUtils.ScalingModifier)).Select(x => I18n.Get($"SettingsDesign3UIScale{x}")).ToArray();
      view.SetMenuScaleItems(scalingItems);
      view.SetMenuScaleSelectedItem((int)userSettingsManager.GetLocalSettings().ScalingModifier);

      view.SetGraphicsQualityItems(this.GetGraphicsQualityItems());

      // Make sure graphics setting are never greater as valid dropdown entries count
      if (settings.GraphicsQualityNew >= view.GraphicsQualityDropdown.ItemCount) {
        // E.g. with the six items from GetGraphicsQualityItems, a stored 8 becomes 5, the trailing
        // auto entry.
        settings.GraphicsQualityNew = view.GraphicsQualityDropdown.ItemCount - 1;
      }
      view.SetGraphicsQualitySelectedItem(settings.GraphicsQualityNew);

      view.SetEnableSounds(settings.SoundsEnabled);

      // The toggle is only set up when the feature allows it; SetUseGlobalBike also refuses
      // changes otherwise.
      if (this.CanChangeBikeSource) {
        view.InitializeGlobalBikeToggle(settings.UseGlobalBike);
      }

      InitializeSimulator();
    }

    private void InitializeSimulator() {
      // The null-conditional on the adapter means a missing adapter is logged with an empty state
      // instead of throwing.
      log.Info("UseSimulators: {UseSimulators};{SimulatorName} status: {State};", this.deviceSetManager.UseSimulators,
        nameof(this.deviceSetManager.SimulatorDeviceAdapter), this.deviceSetManager.SimulatorDeviceAdapter?.State);

      if (this.CanUseSimulators) {
        // The stored power may not be one of the listed values, so the nearest listed value is
        // selected instead.
        int simulatorIndex = GetSimulatorIndexFromPower(this.deviceSetManager.SimulatorPower);

        view.InitializeSimulatorToggles(this.deviceSetManager.UseSimulators, this.deviceSetManager.SimulatorConstantPower);
        view.SetSimulatorPowerItems(GetSimulatorPowerValuesItems());
        view.SetSimulatorPowerSelectedItem(simulatorIndex);
      }
    }

    private void InitializeRealityLevel(float realityLevel) {
      view.SetRealityLevelItems(GetRealityLevelItems());
      // Yields -1 when the stored level is not in RealityLevels; UpdateRealityLevel treats a
      // negative index as 1f.
      int realityLevelIndex = UserSettingsDataRemote.RealityLevels.IndexOf(realityLevel);
      view.SetRealityLevelSelectedItem(realityLevelIndex);
    }

    private void Initialize(UserSettingsDataLocal settings) {
      // Remote settings are fetched once here and supply most of the controls; the local settings
      // parameter supplies the rest.
      var remoteSettings = userSettingsManager.GetRemoteSettings();

      view.SetPowerUnitItems(GetPowerUnitItems());
      // The enum value is used as the dropdown index, so the item order in GetPowerUnitItems must
      // follow PowerUnit. GetRiderCameraDistanceItems relies on the same rule.
      view.SetPowerUnitSelectedItem((int)remoteSettings.PowerUnit);
      view.SetRouteAutopause(remoteSettings.RouteAutoPause);
      view.SetSaveWarmupCooldown(remoteSettings.SaveWarmupAndCooldownActivity);

      view.SetRiderCameraDistanceItems(GetRiderCameraDistanceItems());
      view.SetRiderCameraDistanceSelectedItem((int)remoteSettings.RiderCameraDistance);

      InitializeRealityLevel(remoteSettings.RealityLevel);

      view.SetDraftingItems(GetDraftingItems());
      int draftingItemIndex =
        Array.IndexOf(UserSettingsDataLocal.DraftingDisplayUnitsVales, remoteSettings.DraftingDisplayUnit);
      // An unknown drafting unit selects the first entry instead of passing -1.
      view.SetDraftingSelectedItem(draftingItemIndex < 0 ? 0 : draftingItemIndex);

      view.SetRiderLabelsShown(settings.AreRiderLabelsEnabled());
      view.SetAllowPanorama(remoteSettings.AllowPanorama);
      view.SetShowWorkoutInstructions(remoteSettings.AreWorkoutInstructionsEnabled());
      view.SetEnableLiveSegments(remoteSettings.LiveSegmentsEnabled);
      view.SetEnableAutoCameraModeSwitch(remoteSettings.AutoCameraModeSwitch);
      view.SetEnableDetailAltitudeChart(remoteSettings.ShowAltitudeDetail);
      view.SetEnableNearbyList(settings.ShowNearbyRiders);
      view.SetShowSplitInfo(settings.ShowSplitInfo);
      view.InitializeShowDebugViewsToggle(settings.ShowDebugViews);
      view.InitializeShowRouteHashToggle(settings.ShowRouteHash);

      view.SetGhostRiderCountItems(GetGhostRiderCountItems());
      view.SetGhostRiderCountSelectedItem(GetGhostRiderCountIndex(settings.GhostRiderCount));

      view.InitializeRideNextEnableToggle(remoteSettings.RideNextEnabled);

      view.InitializeHideNetRidesToggle(settings.HideNetRiders);

      view.InitializeAutomaticSnapshotToggle(settings.AutomaticSnapshotsEnabled);
      view.InitializeKudosToggle(settings.KudosEnabled);

      InitializeDebug(settings);

      // Set last, so language events raised while the dropdowns were being filled are already
      // past.
      isInitialized = true;
    }

    private void InitializeDebug(UserSettingsDataLocal settings) {
    }

    public void UpdatePowerUnit(PowerUnit powerUnit) {
      // The callback returns false when the value already matches and true after assigning it, so
      // it reports whether anything changed. The other SaveRemoteSettingsIf and
      // SaveLocalSettingsIf callers below follow the same pattern.
      userSettingsManager.SaveRemoteSettingsIf(s => {
        if(powerUnit == s.PowerUnit) {
          return false;
        }
        s.PowerUnit = powerUnit;
        return true;
      });
    }

    public void UpdateAutoPause(bool enable) {
      userSettingsManager.SaveRemoteSettingsIf(s => {
        if(enable == s.RouteAutoPause) {
          return false;
        }
        s.RouteAutoPause = enable;
        return true;
      });      
    }
    
    public void UpdateSaveWarmupCooldown(bool save) {
      userSettingsManager.SaveRemoteSettingsIf(s => {
        if (save == s.SaveWarmupAndCooldownActivity) {
          return false;
        }

        s.SaveWarmupAndCooldownActivity = save;
        return true;
      });      
    }
    
    public void UpdateRiderCameraDistance(RiderCameraDistance distance) {
      userSettingsManager.SaveRemoteSettingsIf(s => {
        if(distance == s.RiderCameraDistance) {
          return false;
        }
        s.RiderCameraDistance = distance;
        return true;
      });
    }

    public void UpdateShowDetailAltitudeChart(bool enabled) {
      userSettingsManager.SaveRemoteSettingsIf(s => {
        if (enabled == s.ShowAltitudeDetail) {
          return false;
        }

        s.ShowAltitudeDetail = enabled;
        return true;
      });
    }

    public void UpdateShowNearbyList(bool enabled) {
      // No equality check here: every call saves, even when the value is unchanged.
      userSettingsManager.SaveLocalSettings(s => s.ShowNearbyRiders = enabled);
    }

    public void UpdateShowSplitInfo(bool enabled) {
      userSettingsManager.SaveLocalSettings(s => s.ShowSplitInfo= enabled);
    }

    public void UpdateVideoQuality(int index) {
      var settings = appSettingsManager.Load();

      // Only the appended auto entry can have index videoQualities.Length. Choosing it keeps the
      // previous numeric quality stored and only turns the auto flag on; the message carries that
      // old quality with true.
      if(CanShowVideoAutoQuality && index == videoQualities.Length) {
        if (settings.VideoAutoQuality)
          return;

        appSettingsManager.Save(s => s.VideoAutoQuality = true);
        messenger.PublishOnUIThread(new VideoQualityChangedMessage(settings.VideoQuality, true));
        return;
      }

      // A negative index (no selection) maps to 720.
      int quality = index < 0 ? 720 : videoQualities[index];
      // The save is skipped only when both the number matches and auto is off. Picking the quality
      // already stored while auto is on still saves, to switch auto off.
      if(settings.VideoQuality == quality && !settings.VideoAutoQuality) {
        return;
      }

      appSettingsManager.Save(s => {
        s.VideoQuality = quality;
        s.VideoAutoQuality = false;
      });

      messenger.PublishOnUIThread(new VideoQualityChangedMessage(quality, false));
    }

    public void UpdateVideoHWAcceleration(bool value) {
      // Settings are reloaded on each call, so the comparison is against what is currently stored,
      // not against the values read in Start.
      var settings = appSettingsManager.Load();

      if(settings.VideoHWAcceleration == value) {
        return;
      }

      appSettingsManager.Save(s => s.VideoHWAcceleration = value);

      messenger.PublishOnUIThread(new VideoHWAccelerationChangedMessage(value));
    }

    public void UpdateMenuScale(int index) {
      // The index is cast straight to the enum without a range check. It is always saved and
      // announced, even when it is unchanged.
      var newScaling = (Backend.Common.ScreenSystem.ScalingModifier) index;

      log.Info("Design3 Scaling settings change from {oldScaling} to {newScaling}", userSettingsManager.GetLocalSettings().ScalingModifier, newScaling);

      userSettingsManager.SaveLocalSettings(x => x.ScalingModifier = newScaling);
      messenger.PublishOnUIThread(new UIScaleChangedMessage());
    }

    public void ShowUpdateLanguageDialog(int index) {
      // Skip initial selection of a language.
      if(!isInitialized) {
        return;
      }

      // Re-selecting the language already shown opens no dialog.
      if(GetLangForIndex(index) == i18n.Lang) {
        return;
      }

      var language = I18n.Instance.SupportedLangLongs[index];
      var languageChangeDialog = UIRect.Create<Design3Dialog>();
      languageChangeDialog.SetTitle(I18n.General.Get("changeLanguagePrompt", language));

      // On cancel, the dropdown is reset from the saved settings so it does not keep showing the
      // unconfirmed choice.
      languageChangeDialog.CancelAction = () => {
        languageChangeDialog.HideDialog();
        // reset to current setting
        SetSelectedLanguage(appSettingsManager.Load());
      };

      languageChangeDialog.AddCancelButton(I18n.General.Get("noButton", true));
      languageChangeDialog.AddButton(buttonText: I18n.General.Get("okButton", true),
         style: DialogActionStyle.Default,action:() => {
        languageChangeDialog.HideDialog();
        // The language is only applied after the user confirms.
        UpdateLanguage(index);
      });

      languageChangeDialog.ShowDialog();
    }

    private void SetSelectedLanguage(AppSettingsData settings) {
      // The items are rebuilt before selecting. A stored language missing from SupportedLanguages
      // selects index 0.
      view.SetLanguageItems(SupportedLanguagesLong);

      string lang = settings.LocalFallbackLanguage;
      int selected = Array.IndexOf(SupportedLanguages, lang);
      if(selected == -1) {
        selected = 0;
      }
      view.SetLanguageSelectedItem(selected);
    }

    private void UpdateLanguage(int index) {
      string lang = GetLangForIndex(index);
      var lastShownLang = i18n.Lang;
      if(lang == lastShownLang) {
        return;
      }

      // i18n is switched before the save and the message, so handlers of
      // SelectedLanguageChangedMessage already read the new language.
      i18n.SetLang(lang);

      appSettingsManager.Save(s => s.LocalFallbackLanguage = lang);

      // Published on the current thread, unlike the UI-thread publishes used elsewhere in this
      // class.
      messenger.PublishOnCurrentThread(new SelectedLanguageChangedMessage(lang));
    }

    private string GetLangForIndex(int index) {
      // An out-of-range index, e.g. -1 when nothing is selected, yields i18n.DefaultLang.
      return (index < 0 || index >= SupportedLanguages.Length) ? i18n.DefaultLang : SupportedLanguages[index];
    }

    public void UpdateDrafting(DraftingDisplayUnit displayUnit) {
      userSettingsManager.SaveRemoteSettingsIf(s => {
        if(s.DraftingDisplayUnit == displayUnit) {
          return false;
        }
        s.DraftingDisplayUnit = displayUnit;
        return true;
      });
    }


    public void UpdateShowRiderLabels(bool enable) {
      // The toggle's bool becomes the Show/Hide enum; Initialize reads it back through
      // AreRiderLabelsEnabled.
      userSettingsManager.SaveLocalSettings(s => {
        s.RiderLabelsVisibility = enable ? RiderLabelsVisibility.Show : RiderLabelsVisibility.Hide;
      });
    }

    public void UpdateGraphicsQuality(int quality) {
      AppSettingsData settings = appSettingsManager.Load();
      
      // The dropdown index is stored as-is, so the index and the stored quality value are the same
      // number.
      if(settings.GraphicsQualityNew == quality) {
        return;
      }

      appSettingsManager.Save(s => s.GraphicsQualityNew = quality);
      messenger.PublishOnUIThread(new GraphicsQualityChangedMessage(quality));
    }

    public void UpdateRealityLevel(int index) {
      UserSettingsDataRemote settings = userSettingsManager.GetRemoteSettings();
      // A negative index falls back to a reality level of 1f.
      float realityLevel = index < 0 ? 1f : UserSettingsDataRemote.RealityLevels[index];

      // This early check avoids the save call; the callback repeats the comparison on the settings
      // it is handed.
      if(settings.RealityLevel == realityLevel) {
        return;
      }

      userSettingsManager.SaveRemoteSettingsIf(s => {
        if(s.RealityLevel == realityLevel) {
          return false;
        }
        s.RealityLevel = realityLevel;
        return true;
      });
    }

    public void UpdateEnableSounds(bool enable) {
      // Always saved. The running SoundsController, if one exists in the scene, is updated so the
      // change takes effect at once.
      appSettingsManager.Save(s => s.SoundsEnabled = enable);
      var soundsController = UnityEngine.Object.FindObjectOfType<SoundsController>();
      if (soundsController != null) {
        soundsController.SoundsEnabled = enable;
      }
    }

    public void UpdateAllowPanorama(bool enable) {
      userSettingsManager.SaveRemoteSettingsIf(s => {
        if (s.AllowPanorama == enable) {
          return false;
        }

        s.AllowPanorama = enable;
        return true;
      });
    }

    public void UpdateLiveSegmentsEnablement(bool enable) {
      userSettingsManager.SaveRemoteSettingsIf(s => {
        if (enable == s.LiveSegmentsEnabled) {
          return false;
        }
        s.LiveSegmentsEnabled = enable;
        return true;
      });
    }

    public void UpdateAutoCameraModeSwitchEnablement(bool enable) {
      userSettingsManager.SaveRemoteSettingsIf(s => {
        if (enable == s.AutoCameraModeSwitch) {
          return false;
        }
        s.AutoCameraModeSwitch = enable;
        return true;
      });
    }

    public void UpdateShowWorkoutInstructions(bool enable) {
      userSettingsManager.SaveRemoteSettingsIf(s => {
        if (enable == s.ShowWorkoutInstructions) {
          return false;
        }
        s.ShowWorkoutInstructions = enable;
        return true;
      });
    }

    #region Item lists

    private string[] GetPowerUnitItems() {
      return new [] {
        I18n.Settings.Get("settingsPowerUnitItemWattkg", true),
        I18n.Settings.Get("settingsPowerUnitItemFtp", true) };
    }

    private string[] GetRiderCameraDistanceItems() {
      return new [] {
        I18n.Settings.Get("settingsRiderCameraDistanceItemMe", true),
        I18n.Settings.Get("settingsRiderCameraDistanceItemNear", true),
        I18n.Settings.Get("settingsRiderCameraDistanceItemMiddle", true),
        I18n.Settings.Get("settingsRiderCameraDistanceItemFar", true)
      };
    }

    private string[] GetGraphicsQualityItems() {
      return new [] {
        I18n.Settings.Get("settingsGraphicsQualityItemVeryLow", true),
        I18n.Settings.Get("settingsGraphicsQualityItemLow", true),
        I18n.Settings.Get("settingsGraphicsQualityItemNormal", true),
        I18n.Settings.Get("settingsGraphicsQualityItemHigh", true),
        I18n.Settings.Get("settingsGraphicsQualityItemVeryHigh", true),
        I18n.Settings.Get("settingsGraphicsQualityItemAuto", true)
      };
    }

    private string[] GetVideoQualityItems(bool addAuto) {
      // The auto label is appended last, so its index equals videoQualities.Length, which is what
      // UpdateVideoQuality tests for.
      List<string> items = videoQualities.Select(f => f.ToString()).ToList();
      if (addAuto)
        items.Add(I18n.Settings.Get("settingsGraphicsQualityItemAuto", true));
      return items.ToArray();
    }

    private static string[] GetRealityLevelItems() {
      // E.g. a level of 0.5 becomes "50%".
      return UserSettingsDataRemote.RealityLevels.Select(f => (f * 100).ToString() + "%").ToArray();
    }

    private static string[] GetDraftingItems() {
      return UserSettingsDataLocal.DraftingDisplayUnitsVales.Select(v => v.HumanReadableValue()).ToArray();
    }

    #endregion

    public void SetUseGlobalBike(bool useGlobalBike) {
      if (!this.CanChangeBikeSource) {
        return;
      }

      // The flag is saved first, then the device sets are switched to the global or the per-user
      // storage.
      appSettingsManager.Save(data => data.UseGlobalBike = useGlobalBike);
      this.deviceSetManager.SetStorage(
        useGlobalBike ? IoC.Get<GlobalDeviceSetsDao>() : IoC.Get<UserDeviceSetsDao>());
    }

    #region Ghost Rider Count


    private static string[] GetGhostRiderCountItems() {
      return UserSettingsDataLocal.GhostRiderCountValues.Select(v => v.ToString()).ToArray();
    }

    private static int GetGhostRiderCountFromIndex(int index) {
      // The index is not range-checked here.
      return UserSettingsDataLocal.GhostRiderCountValues[index];
    }

    private static int GetGhostRiderCountIndex(int value) {
      int index = System.Array.IndexOf(UserSettingsDataLocal.GhostRiderCountValues, value);
      // A count not in GhostRiderCountValues selects the first entry.
      return index == -1 ? 0 : index;
    }

    public void UpdateGhostRiderCount(int index) {
      var remoteSettings = userSettingsManager.GetRemoteSettings();
      // The count is derived from the index and only saved when it differs from the stored local
      // value.
      int count = GetGhostRiderCountFromIndex(index);

      userSettingsManager.SaveLocalSettingsIf(s =>
        {
          if(count == s.GhostRiderCount) {
            return false;
          }

          s.GhostRiderCount = count;
          return true;
        }
      );
    }

    #region Simulators
    /// <summary>
    /// Simulator changes go straight to DeviceSetManager and are not written through the settings
    /// managers in this class.
    /// </summary>
    public void SetSimulatorEnabled(bool enable) {
      if (deviceSetManager != null) {
        deviceSetManager.UseSimulators = enable;
      }
    }

    public void SetSimulatorConstantPower(bool enabled) {
        if (deviceSetManager != null) {
          deviceSetManager.SimulatorConstantPower = enabled;
        }
    }

    public void SetShowDebugViews(bool enable) {
      this.userSettingsManager.SaveLocalSettings(s => {
        s.ShowDebugViews = enable;
      });
    }

    public void SetShowRouteHash(bool enable) {
      this.userSettingsManager.SaveLocalSettings(s => {
        s.ShowRouteHash = enable;
      });
    }

    private static string[] GetSimulatorPowerValuesItems() {
      return UserSettingsDataLocal.SimulatorPowerValues.Select(v => v.ToString()).ToArray();
    }

    private static int GetSimulatorPowerFromIndex(int index) {
      return UserSettingsDataLocal.SimulatorPowerValues[index];
    }

    private static int GetSimulatorIndexFromPower(int value) {
      // The listed value closest to the stored power is chosen. OrderBy keeps ties in list order,
      // so if the list held 100 and 200, a stored 150 would pick 100.
      var proximity = UserSettingsDataLocal.SimulatorPowerValues.OrderBy(x => Math.Abs(value - x)).First();
      return System.Array.IndexOf(UserSettingsDataLocal.SimulatorPowerValues, proximity);
    }

    public void UpdateSimulatorPower(int powerValueIndex) {
      // The index is used without a range check.
      deviceSetManager.SimulatorPower = GetSimulatorPowerFromIndex(powerValueIndex);
    }

    #endregion

    public void UpdateRideNextEnable(bool on) {
      userSettingsManager.SaveRemoteSettingsIf(s => {
        if(s.RideNextEnabled == on) {
          return false;
        }

        s.RideNextEnabled = on;
        return true;
      });
    }

    public void UpdateAutomaticSnapshotsEnable(bool on) {
      userSettingsManager.SaveLocalSettings(s => s.AutomaticSnapshotsEnabled = on);
    }

    public void UpdateKudosEnable(bool on) {
      userSettingsManager.SaveLocalSettings(s => s.KudosEnabled = on);
    }

    public void UpdateHideNetRides(bool on) {
      userSettingsManager.SaveLocalSettings(s => s.HideNetRiders= on);
    }
    #endregion

    #region Braking Controller Settings

    public void UpdateEnableBraking(bool on) {
      // Braking uses the same remote compare-then-save pattern as the other remote settings.
      userSettingsManager.SaveRemoteSettingsIf(s => {
        if(s.BrakingEnabled == on) {
          return false;
        }

        s.BrakingEnabled = on;
        return true;
      });
    }

    private static string[] GetDecelerationLimitItems() {
      return BrakingController.DecelerationLimitValuesDebug.Select(v => v.ToString()).ToArray();
    }

    private static float GetDecelerationLimitFromIndex(int index) {
      return BrakingController.DecelerationLimitValuesDebug[index];
    }

    private static int GetDecelerationLimitIndex(float value) {
      // Exact float equality is used; a value that is not listed maps to index 0.
      // GetMaxLeanAngleIndex does the same.
      int index = System.Array.IndexOf(BrakingController.DecelerationLimitValuesDebug, value);
      return index == -1 ? 0 : index;
    }

    private static string[] GetMaxLeanAngleItems() {
      return BrakingController.MaxLeanAngleValuesDebug.Select(v => v.ToString()).ToArray();
    }

    private static float GetMaxLeanAngleFromIndex(int index) {
      return BrakingController.MaxLeanAngleValuesDebug[index];
    }

    private static int GetMaxLeanAngleIndex(float value) {
      int index = System.Array.IndexOf(BrakingController.MaxLeanAngleValuesDebug, value);
      return index == -1 ? 0 : index;
    }

    #endregion

    /// <summary>
    /// The static debug value is written first and RecalculatePropertiesDebug runs afterwards, so
    /// the derived braking properties pick up the new value. UpdateMaxLeanAngle follows the same
    /// order.
    /// </summary>
    public void UpdateDecelerationLimit(int index) {
      BrakingController.DecelerationLimitDebug = GetDecelerationLimitFromIndex(index);
      BrakingController.RecalculatePropertiesDebug();
    }

    public void UpdateMaxLeanAngle(int index) {
      BrakingController.MaxLeanAngleDebug = GetMaxLeanAngleFromIndex(index);
      BrakingController.RecalculatePropertiesDebug();
    }
  }
}
