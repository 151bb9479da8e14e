/*
 * Backs the settings screens by reading and writing three stores: app settings through
 * AppSettingsManager, and local and remote user settings through IUserSettingsManager. Each data
 * property calls Load or Get again on every access, so methods that need several fields copy the
 * result into a local first. Most Update methods take a dropdown position or a flag, map it to a
 * stored value, and write it only when it differs from what is stored. Changes that other parts
 * must react to are announced through the inherited messenger. Dropdown labels come from the same
 * arrays and enums that the Update and Get…Index methods use, so list positions line up in both
 * directions.
 */
using QRDialog = Sydenor.UI.UIToolkit.Common.Dialogs.QRDialog;
using ArApp.Bff.Client;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Common.ScreenSystem;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.PerformanceTest;
using Sydenor.Backend.Route.TestRider;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Sys.Sounds;
using Sydenor.UI.Training;
using Sydenor.UI.Training.AR;
using Sydenor.UI.Training.PacePartnerRiders;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.RideSettings.PacePartners;
using Sydenor.UI.UIToolkit.Training;
using Sydenor.UI.Utils;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using PeldaRia.UI.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Sydenor.UI.UIToolkit.Settings
{
    public class SettingsController : Backend.EventAggregatorSubscriber
    {
        private readonly AppSettingsManager appSettingsManager;

        private readonly TrainingARController arController;

        private readonly DeviceSetManager deviceSetManager;

        private readonly IFeatureFlagManager featureFlagManager;

        private readonly IUserProfileManager userProfileManager;

        private readonly SoundsController soundsController;

        private readonly SydenorUrlProvider urlProvider;
        private readonly IUserSettingsManager userSettingsManager;

        private readonly IBffMiscClient bffMiscClient;

        private readonly UitkScreen screen;

        private RouteDetail route;
        public AppSettingsData AppSettingsData { get => appSettingsManager.Load(); }
        public UserSettingsDataLocal UserSettingsDataLocal { get => userSettingsManager.GetLocalSettings(); }
        public UserSettingsDataRemote UserSettingsDataRemote { get => userSettingsManager.GetRemoteSettings(); }
        /// <summary>
        /// Starts as an empty dictionary and is replaced only when FetchHints finishes, so anything
        /// that reads it right after construction sees no hints.
        /// </summary>
        public Dictionary<SettingsType, SettingsHintData> HintsData { get; private set; } = new();

        public SettingsController(
          AppSettingsManager appSettingsManager,
          IUserSettingsManager userSettingsManager,
          DeviceSetManager deviceSetManager,
          IFeatureFlagManager featureFlagManager,
          IUserProfileManager userProfileManager,
          SydenorUrlProvider urlProvider,
          SoundsController soundsController,
          TrainingARController arController,
          IBffMiscClient bffMiscClient,
          UitkScreen screen)
          : base(null, true)
        {
            this.appSettingsManager = appSettingsManager;
            this.userSettingsManager = userSettingsManager;
            this.deviceSetManager = deviceSetManager;
            this.featureFlagManager = featureFlagManager;
            this.userProfileManager = userProfileManager;
            this.urlProvider = urlProvider;
            this.soundsController = soundsController;
            this.arController = arController;
            this.bffMiscClient = bffMiscClient;
            this.screen = screen;

            // The fetch is started without being awaited, so the constructor returns before any
            // hints have arrived.
            FetchHints().AsyncCall();
        }

        private async Task FetchHints()
        {
            var hints = await bffMiscClient.GetSettingsHintsAsync();
            // A null response becomes an empty dictionary, and hint types that convert to
            // SettingsType.Unknown are dropped. If two hints convert to the same SettingsType,
            // ToDictionary throws and HintsData keeps its previous value.
            HintsData = hints?
                // Filter hints types the client does not expect
                .Where(h => h.Type.ConvertToSettingsType() is not SettingsType.Unknown)
                // Create dictionary from validated hints
                .ToDictionary(h => h.Type.ConvertToSettingsType(), h => new SettingsHintData(h))
                // Fallback to an empty dictionary
                ?? new Dictionary<SettingsType, SettingsHintData>();
        }

        /// <summary>
        /// Array positions here are the indexes that GetLangForIndex and GetIndexForLang use, and
        /// they match SupportedLanguagesLong and SupportedLanguagesFlags item for item.
        /// </summary>
        public static string[] SupportedLanguages { get => I18n.Instance.SupportedLangs; }

        public List<string> SupportedLanguagesLong => I18n.Instance.SupportedLangLongs.ToList();

        /// <summary>
        /// A language code x maps to the path "Images/Design3/Settings/Flags/square-flag-x", in the
        /// same order as SupportedLanguages.
        /// </summary>
        public List<string> SupportedLanguagesFlags => SupportedLanguages.Select(x => "Images/Design3/Settings/Flags/square-flag-" + x).ToList();

        public bool CanShowDownloadsSettings { get => Platform.IsDesktop; }

        /// <summary>
        /// The index is cast straight to ScalingModifier with no range check. UIScaleChangedMessage
        /// is published after the save so listeners can rescale the UI.
        /// </summary>
        public void UpdateMenuScale(int index)
        {
            var newModifierValue = (ScalingModifier)index;
            userSettingsManager.SaveLocalSettings(x => x.ScalingModifier = newModifierValue);

            messenger.PublishOnUIThread(new UIScaleChangedMessage());
        }

        public async Task OpenRidersPortalUrl()
        {
            // The public URL is built first because both the fallback path and the QR path need
            // it.
            var publicUrl = urlProvider.GetPublicUrl(RidersPortalAuthUrl.UserSettings.ToPublic());

            if (AppConfig.CanUseExternalBrowser)
            {
                try
                {
                    // Getting the authenticated URL is awaited. Any exception from it, or from
                    // opening it, falls back to the public URL.
                    var url = await urlProvider.GetAuthUrl(RidersPortalAuthUrl.UserSettings);
                    UIUtils.OpenUrl(url);
                }
                catch
                {
                    UIUtils.OpenUrl(publicUrl);
                }
            }
            else
            {
                // When no external browser can be used, the public URL is shown as a QR code under
                // the upper-cased portal button label.
                var qrDialog = QRDialog.Create(QRDialogViewModelFactory.CreateFromStringUrl(publicUrl.ToString(), I18n.Get("RidersPortalButton").ToUpper()));
                screen.ShowDialog(qrDialog, true);
            }
        }

        public void ShowResetSettingsToDefaultDialog()
        {
            // Only the Yes button carries an action (ResetSettingsToDefault); No has no callback.
            var dialog = new SimpleUitkDialog(
                I18n.Get("ResetSettingsDialogTitle"),
                I18n.Get("ResetSettingsDialogDescription"),
                new(
                    SimpleUitkDialog.ButtonStyle.Highlight,
                    I18n.General.Get("yesButton"),
                    ResetSettingsToDefault
                ),
                new(
                    SimpleUitkDialog.ButtonStyle.Default,
                    I18n.General.Get("noButton")
                )
            );

            screen.ShowDialog(dialog, false);
        }

        private void ResetSettingsToDefault()
        {
            // All three stores are reset, not just the one this screen edits.
            userSettingsManager.SaveLocalSettings(s => s.ResetToDefault());
            userSettingsManager.SaveRemoteSettings(s => s.ResetToDefault());
            appSettingsManager.Save(s => s.ResetToDefault());

            // Published because a reset can change the scaling modifier, just as UpdateMenuScale
            // does.
            messenger.PublishOnUIThread(new UIScaleChangedMessage());

            (screen as DashboardSettingsScreen)?.Refresh();
        }

        /// <summary>
        /// The early return compares the mapped language, so an out-of-range i that maps to the
        /// current default language also returns here.
        /// </summary>
        public void ShowUpdateLanguageDialog(int i)
        {
            if (GetLangForIndex(i) == I18n.Instance.Lang) // No change, return
            {
                return;
            }

            // SupportedLangLongs is indexed with i directly, so i must be a valid position in that
            // array.
            var languageName = I18n.Instance.SupportedLangLongs[i];
            var dialog = new SimpleUitkDialog(
                I18n.Get("LanguageChangeDialogTitle", languageName),
                I18n.Get("LanguageChangeDialogDescription"),
                new(
                    SimpleUitkDialog.ButtonStyle.Highlight,
                    I18n.General.Get("yesButton"),
                    () => UpdateLanguage(i)
                ),
                new(
                    SimpleUitkDialog.ButtonStyle.Default,
                    I18n.General.Get("noButton")
                )
            );
            screen.ShowDialog(dialog, false);
        }

        /// <summary>
        /// Checks again for no change, because this runs later, when the user confirms the dialog,
        /// and the language may have changed in the meantime.
        /// </summary>
        private void UpdateLanguage(int index)
        {
            var lang = GetLangForIndex(index);
            if (lang == I18n.Instance.Lang)
            {
                return;
            }

            // The language is applied in memory first. It is then saved to the user profile and as
            // the app's local fallback language, and finally announced on the current thread, not
            // the UI thread as other messages here are.
            I18n.Instance.SetLang(lang);

            userProfileManager.SaveIf((n) => n.WithLanguage(lang).Done());
            appSettingsManager.Save((s) => s.LocalFallbackLanguage = lang);

            messenger.PublishOnCurrentThread(new SelectedLanguageChangedMessage(lang));
        }

        /// <summary>
        /// Out-of-range input, such as -1 or SupportedLanguages.Length, returns DefaultLang instead
        /// of throwing.
        /// </summary>
        private string GetLangForIndex(int index)
        {
            if (index < 0 || index >= SupportedLanguages.Length)
            {
                return I18n.Instance.DefaultLang;
            }

            return SupportedLanguages[index];
        }

        /// <summary>
        /// An unknown language returns 0, the first entry. That entry is not necessarily
        /// DefaultLang, which GetLangForIndex uses as its fallback.
        /// </summary>
        public int GetIndexForLang(string lang)
        {
            var index = Array.IndexOf(SupportedLanguages, lang);

            if (index == -1)
            {
                index = 0;
            }

            return index;
        }

        /// <summary>
        /// The change is saved and applied to the sounds controller at once; no message is
        /// published.
        /// </summary>
        public void UpdateSoundsEnabled(bool enable)
        {
            appSettingsManager.Save(s => s.SoundsEnabled = enable);

            soundsController.SoundsEnabled = enable;
        }

        public void UpdateDownloadsFolder(string folderPath)
        {
            // The lambda returns false when the value already matches and true after changing it,
            // which tells the manager whether anything changed. The other *If methods below follow
            // the same pattern.
            userSettingsManager.SaveLocalSettingsIf(s =>
            {
                if (folderPath == s.DownloadsFolder)
                {
                    return false;
                }

                s.DownloadsFolder = folderPath;
                return true;
            });
        }

        public void UpdateAllowPanorama(bool allow)
        {
            // AllowPanorama, route segments, ride next, warmup/cooldown and the save-warmup flag
            // are remote settings. Wi-Fi sensor, on-screen shifting and snapshots are local.
            userSettingsManager.SaveRemoteSettingsIf(s =>
            {
                if (s.AllowPanorama == allow)
                {
                    return false;
                }

                s.AllowPanorama = allow;
                return true;
            });
        }

        public void UpdateRouteSegmentsEnabled(bool enable)
        {
            userSettingsManager.SaveRemoteSettingsIf(s =>
            {
                if (enable == s.RouteSegmentsEnabled)
                {
                    return false;
                }

                s.RouteSegmentsEnabled = enable;
                return true;
            });
        }

        public void UpdateRideNextEnabled(bool enable)
        {
            userSettingsManager.SaveRemoteSettingsIf(s =>
            {
                if (s.RideNextEnabled == enable)
                {
                    return false;
                }

                s.RideNextEnabled = enable;
                return true;
            });
        }

        public void UpdateWarmupCooldownEnabled(bool enable)
        {
            userSettingsManager.SaveRemoteSettingsIf(s =>
            {
                if (s.WarmupCooldownEnabled == enable)
                {
                    return false;
                }

                s.WarmupCooldownEnabled = enable;
                return true;
            });
        }

        public void UpdateWifiSensorEnabled(bool wifiSensorEnabled) =>
            userSettingsManager.SaveLocalSettingsIf(local =>
            {
                if (local.WifiSensorEnabled == wifiSensorEnabled)
                {
                    return false;
                }

                local.WifiSensorEnabled = wifiSensorEnabled;
                return true;
            });

        public void UpdateOnScreenVirtualShiftingEnabled(bool onScreenShiftingEnabled) =>
            userSettingsManager.SaveLocalSettingsIf(local =>
            {
                if (local.OnScreenVirtualShiftingEnabled == onScreenShiftingEnabled)
                {
                    return false;
                }

                local.OnScreenVirtualShiftingEnabled = onScreenShiftingEnabled;
                return true;
            });

        public void UpdateAutomaticSnapshotsEnabled(bool enable)
        {
            // Saved unconditionally, with no check for an unchanged value, unlike the *If methods
            // around it.
            userSettingsManager.SaveLocalSettings(s => s.AutomaticSnapshotsEnabled = enable);
        }

        public void UpdateSaveWarmupCooldown(bool save)
        {
            userSettingsManager.SaveRemoteSettingsIf(s =>
            {
                if (save == s.SaveWarmupAndCooldownActivity)
                {
                    return false;
                }

                s.SaveWarmupAndCooldownActivity = save;
                return true;
            });
        }

        /// <summary>
        /// Apple Health controls are offered only on iOS.
        /// </summary>
        public bool CanShowEnabledAppleHealth => Platform.IsIos;

        public void UpdateAppleHealthEnabled(bool enable) => userSettingsManager.SaveLocalSettings(s => s.AppleHealthIntegrationEnabled = enable);

        /// <summary>
        /// The position in this list is cast straight to RiderCameraDistance by
        /// UpdateRiderCameraDistance, so the label order must match that enum's values.
        /// </summary>
        public List<string> GetRiderCameraDistanceItems => new()
        {
            I18n.Settings.Get("settingsRiderCameraDistanceItemMe"),
            I18n.Settings.Get("settingsRiderCameraDistanceItemNear"),
            I18n.Settings.Get("settingsRiderCameraDistanceItemMiddle"),
            I18n.Settings.Get("settingsRiderCameraDistanceItemFar")
        };

        public void UpdateRiderCameraDistance(int index)
        {
            var newDistance = (RiderCameraDistance)index;
            userSettingsManager.SaveRemoteSettingsIf(s =>
            {
                if (newDistance == s.RiderCameraDistance)
                {
                    return false;
                }

                s.RiderCameraDistance = newDistance;
                return true;
            });
        }

        public void UpdateRealityLevel(bool increase)
        {
            // Steps one position through RealityLevels. For example, with levels [0.25, 0.5, 1.0]
            // and a current 0.5, increase goes 1 → 2 and selects 1.0. Increasing again goes to 3
            // and is clamped back to 2, so nothing is saved.
            var realityLevelIndex = UserSettingsDataRemote.RealityLevels.IndexOf(UserSettingsDataRemote.RealityLevel);
            if (increase)
            {
                realityLevelIndex++;
            }
            else
            {
                realityLevelIndex--;
            }
            realityLevelIndex = Math.Clamp(realityLevelIndex, 0, UserSettingsDataRemote.RealityLevels.Length - 1);
            userSettingsManager.SaveRemoteSettingsIf(s =>
            {
                // Mathf.Approximately is used because the levels are floats.
                if (Mathf.Approximately(s.RealityLevel, UserSettingsDataRemote.RealityLevels[realityLevelIndex]))
                {
                    return false;
                }

                s.RealityLevel = UserSettingsDataRemote.RealityLevels[realityLevelIndex];
                return true;
            });
        }

        /// <summary>
        /// Must be called before ShowRidePartnersManagementInRideScreen, which reads route.Id.
        /// </summary>
        public void SetRoute(RouteDetail route) => this.route = route;

        public void ShowRidePartnersManagementInRideScreen()
        {
            PacePartnerManager pacePartnerManager;

            // Throws when the controller belongs to any screen other than InRideSettingsScreen,
            // such as the dashboard settings screen.
            if (screen is not InRideSettingsScreen inRideSettingsScreen)
            {
                throw new InvalidOperationException("Ride partner management can only be shown from an in-ride settings screen!");
            }

            var routeTrainingScreen = Screens.GetScreen<RouteTrainingScreen>();

            // This resolves to null if no RouteTrainingScreen exists or its controller is another
            // type. The null-forgiving operator only silences the compiler warning, so null still
            // reaches Init.
            pacePartnerManager = (routeTrainingScreen?.BaseController as RouteTrainingScreenController)?.PacePartnerManager!;

            var managementScreen = Screens.Create<RidePartnerManagementScreen>();
            managementScreen.Init(route.Id, true, pacePartnerManager);
            // When the management screen closes, the in-ride settings screen refreshes so it shows
            // any partner changes.
            managementScreen.OnCloseAction = () => inRideSettingsScreen.Refresh();
            Screens.Push(managementScreen);
        }

        public void UpdateGhostRidersCount(bool increase)
        {
            // Same stepping as UpdateRealityLevel, but with exact integer comparison. For example,
            // with values [0, 5, 10] and a current 10, increase clamps 3 back to 2, the lambda
            // returns false, and nothing is written.
            var ghostRidersIndex = UserSettingsDataLocal.GhostRiderCountValues.IndexOf(UserSettingsDataLocal.GhostRiderCount);
            if (increase)
            {
                ghostRidersIndex++;
            }
            else
            {
                ghostRidersIndex--;
            }
            ghostRidersIndex = Math.Clamp(ghostRidersIndex, 0, UserSettingsDataLocal.GhostRiderCountValues.Length - 1);
            userSettingsManager.SaveLocalSettingsIf(s =>
            {
                if (s.GhostRiderCount == UserSettingsDataLocal.GhostRiderCountValues[ghostRidersIndex])
                {
                    return false;
                }

                s.GhostRiderCount = UserSettingsDataLocal.GhostRiderCountValues[ghostRidersIndex];
                return true;
            });
        }

        public void UpdateHideNetRiders(bool hide) => userSettingsManager.SaveLocalSettings(s => s.HideNetRiders = hide);

        /// <summary>
        /// Auto quality needs FFmpeg support plus both the adaptive-resolution and SXPlayer feature
        /// flags.
        /// </summary>
        private bool CanShowVideoAutoQuality => SystemSupportHelper.IsFFmpegSupported && featureFlagManager.GetBool(FeatureFlag.AdaptiveVideoResolution) && featureFlagManager.GetBool(FeatureFlag.SXPlayer);

        private bool CanShowVideo2KQuality => featureFlagManager.GetBool(FeatureFlag.VideoStream2K);

        public bool CanShowVideoHwAcceleration => SystemSupportHelper.IsFFmpegSupported && featureFlagManager.GetBool(FeatureFlag.SXPlayer);

        /// <summary>
        /// The 2K flag decides whether StreamingQualities includes 1440. For example, 720 becomes
        /// "720", 1080 becomes "1080 (HD)" and 1440 becomes "1440 (2K)". When allowed, Auto is
        /// appended last, so its index equals the number of qualities, which UpdateVideoQuality
        /// relies on.
        /// </summary>
        public List<string> GetVideoQualityItems()
        {
            var qualities = RouteVideoSetData.StreamingQualities(CanShowVideo2KQuality);
            List<string> qualityItems = new();
            foreach (var quality in qualities)
            {
                if (quality == 1080)
                {
                    qualityItems.Add($"{quality} (HD)");
                }
                else if (quality == 1440)
                {
                    qualityItems.Add($"{quality} (2K)");
                }
                else
                {
                    qualityItems.Add($"{quality}");
                }
            }
            if (CanShowVideoAutoQuality)
            {
                qualityItems.Add(I18n.Settings.Get("settingsGraphicsQualityItemAuto"));
            }
            return qualityItems;
        }

        public int GetVideoQualityIndex()
        {
            var appSettings = AppSettingsData;
            var qualityItems = GetVideoQualityItems();
            var quality = appSettings.VideoQuality;
            // Matches by prefix, so a stored 1080 finds "1080 (HD)". A stored quality not in the
            // list falls back to index 1, the second entry.
            var index = qualityItems.FindIndex(item => item.StartsWith($"{quality}"));
            if (index == -1)
            {
                index = 1;
            }

            // The auto flag overrides the stored resolution, selecting the last item. This applies
            // only while auto is allowed; otherwise the stored resolution's index is used.
            if (CanShowVideoAutoQuality && appSettings.VideoAutoQuality)
            {
                index = qualityItems.Count - 1;
            }
            return index;
        }

        public string GetVideoQualityItem()
        {
            var qualityItems = GetVideoQualityItems();
            var index = GetVideoQualityIndex();
            return qualityItems[index];
        }

        public void UpdateVideoQuality(int index)
        {
            var appSettings = AppSettingsData;
            // An index one past the last streaming quality means the Auto item. VideoQuality is
            // left as it is and sent along with the auto flag.
            if (CanShowVideoAutoQuality && index == RouteVideoSetData.StreamingQualities(CanShowVideo2KQuality).Length)
            {
                if (appSettings.VideoAutoQuality)
                {
                    return;
                }

                appSettingsManager.Save(s => s.VideoAutoQuality = true);
                messenger.PublishOnUIThread(new VideoQualityChangedMessage(appSettings.VideoQuality, true));
                return;
            }

            // A negative index falls back to 720. An index past the end (or equal to the length
            // when Auto is hidden) throws.
            var quality = index < 0 ? 720 : RouteVideoSetData.StreamingQualities(CanShowVideo2KQuality)[index];
            // Skips the write only when the resolution matches and auto is off. Choosing the
            // current resolution while auto is on still saves, to clear the flag.
            if (appSettings.VideoQuality == quality && !appSettings.VideoAutoQuality)
            {
                return;
            }

            appSettingsManager.Save(s =>
            {
                s.VideoQuality = quality;
                s.VideoAutoQuality = false;
            });
            messenger.PublishOnUIThread(new VideoQualityChangedMessage(quality, false));
        }

        /// <summary>
        /// Six labels from very low to auto. UpdateGraphicsQuality stores whatever int it receives,
        /// with no range check.
        /// </summary>
        public List<string> GetGraphicsQualityItems => new()
        {
            I18n.Settings.Get("settingsGraphicsQualityItemVeryLow"),
            I18n.Settings.Get("settingsGraphicsQualityItemLow"),
            I18n.Settings.Get("settingsGraphicsQualityItemNormal"),
            I18n.Settings.Get("settingsGraphicsQualityItemHigh"),
            I18n.Settings.Get("settingsGraphicsQualityItemVeryHigh"),
            I18n.Settings.Get("settingsGraphicsQualityItemAuto")
        };

        public void UpdateGraphicsQuality(int quality)
        {
            // An unchanged value returns early, so no save happens and no
            // GraphicsQualityChangedMessage is sent.
            if (AppSettingsData.GraphicsQualityNew == quality)
            {
                return;
            }

            appSettingsManager.Save(s => s.GraphicsQualityNew = quality);
            messenger.PublishOnUIThread(new GraphicsQualityChangedMessage(quality));
        }

        public void UpdateVideoHwAcceleration(bool value)
        {
            // Same early return as UpdateGraphicsQuality: the save and
            // VideoHWAccelerationChangedMessage happen only on a real change.
            if (AppSettingsData.VideoHWAcceleration == value)
            {
                return;
            }

            appSettingsManager.Save(s => s.VideoHWAcceleration = value);
            messenger.PublishOnUIThread(new VideoHWAccelerationChangedMessage(value));
        }

        public bool ShowDevSection => featureFlagManager.CanShowDevSettings();

        /// <summary>
        /// The simulator properties pass straight through to DeviceSetManager; nothing here saves
        /// them.
        /// </summary>
        public bool SimulatorEnabled
        {
            get => deviceSetManager.UseSimulators;
            set => deviceSetManager.UseSimulators = value;
        }

        public bool SimulatorConstantPower
        {
            get => deviceSetManager.SimulatorConstantPower;
            set => deviceSetManager.SimulatorConstantPower = value;
        }

        public int SimulatorPower
        {
            get => deviceSetManager.SimulatorPower;
            // Clamped to 0–2000, so 2500 is stored as 2000 and -10 as 0.
            set => deviceSetManager.SimulatorPower = Mathf.Clamp(value, 0, 2000);
        }

        public void SetShowDebugViews(bool enable) => userSettingsManager.SaveLocalSettings(s => s.ShowDebugViews = enable);

        public bool ExhibitionModeEnabled
        {
            get => AppSettingsData.ExhibitionMode;
            set
            {
                // Sets the flag on the object that Load returned and also writes it through Save.
                AppSettingsData.ExhibitionMode = value;
                appSettingsManager.Save(s => s.ExhibitionMode = value);
            }
        }

        public bool ShowAdvancedDevOptions => featureFlagManager.ShowAdvancedDevOptions();

        public void UpdateOvertakingDistance(int index)
        {
            // The index goes straight into OvertakingDistances, so a position outside that array
            // throws. Positions match GetOvertakingDistanceItems.
            var newDistance = UserSettingsDataRemote.OvertakingDistances[index];
            userSettingsManager.SaveRemoteSettingsIf(s =>
            {
                if (newDistance == s.OvertakingDistance)
                {
                    return false;
                }

                s.OvertakingDistance = newDistance;
                return true;
            });
        }

        public void UpdatePerformanceTestMode(int index)
        {
            // Dropdown items come from Enum.GetNames, which orders names by value. Casting the
            // position back gives the chosen member only while the enum's values run 0, 1, 2 and
            // so on.
            var newMode = (PerformanceTestMode)index;
            userSettingsManager.SaveLocalSettingsIf(s =>
            {
                if (newMode == s.PerformanceTestMode)
                {
                    return false;
                }

                s.PerformanceTestMode = newMode;
                return true;
            });
        }

        public void UpdateTestRiderCount(int index)
        {
            // Looked up in TestRiderCountValues, whose order GetTestRiderCountItems and
            // GetTestRiderCountIndex share.
            var newCount = UserSettingsDataLocal.TestRiderCountValues[index];
            userSettingsManager.SaveLocalSettingsIf(s =>
            {
                if (newCount == s.TestRiderCount)
                {
                    return false;
                }

                s.TestRiderCount = newCount;
                return true;
            });
        }

        public void UpdateTestRiderMode(int index)
        {
            var newMode = (TestRiderMode)index;
            userSettingsManager.SaveLocalSettingsIf(s =>
            {
                if (newMode == s.TestRiderMode)
                {
                    return false;
                }

                s.TestRiderMode = newMode;
                return true;
            });
        }

        public void UpdateTestRidersMode(int index)
        {
            var newMode = (TestRidersMode)index;
            userSettingsManager.SaveLocalSettingsIf(s =>
            {
                if (newMode == s.TestRidersMode)
                {
                    return false;
                }

                s.TestRidersMode = newMode;
                return true;
            });
        }

        public void UpdateTestRiderPower(int index)
        {
            // Positions come from SimulatorPowerValues, the array that GetTestRiderPowerIndex and
            // GetTestRiderPowerItems use, but the result is written to TestRiderPower. This is
            // separate from the clamped SimulatorPower property.
            var newPower = UserSettingsDataLocal.SimulatorPowerValues[index];
            userSettingsManager.SaveLocalSettingsIf(s =>
            {
                if (newPower == s.TestRiderPower)
                {
                    return false;
                }

                s.TestRiderPower = newPower;
                return true;
            });
        }

        public void UpdateTestRiderSpeed(int index)
        {
            // Positions come from TestRiderSpeedValues, shared with GetTestRiderSpeedIndex and
            // GetTestRiderSpeedItems.
            var newSpeed = UserSettingsDataLocal.TestRiderSpeedValues[index];
            userSettingsManager.SaveLocalSettingsIf(s =>
            {
                if (newSpeed == s.TestRiderSpeed)
                {
                    return false;
                }

                s.TestRiderSpeed = newSpeed;
                return true;
            });
        }

        public void UpdateTestRiderGender(int index)
        {
            var newGender = (TestRiderGender)index;
            userSettingsManager.SaveLocalSettingsIf(s =>
            {
                if (newGender == s.TestRiderGender)
                {
                    return false;
                }

                s.TestRiderGender = newGender;
                return true;
            });
        }

        public void UpdateTestRiderSpeedSource(int index)
        {
            var newSource = (TestRiderSpeedSource)index;
            userSettingsManager.SaveLocalSettingsIf(s =>
            {
                if (newSource == s.TestRiderSpeedSource)
                {
                    return false;
                }

                s.TestRiderSpeedSource = newSource;
                return true;
            });
        }

        public void UpdateTestRiderCadence(int index)
        {
            // Positions come from TestRiderCadenceValues, shared with GetTestRiderCadenceIndex and
            // GetTestRiderCadenceItems.
            var newCadence = UserSettingsDataLocal.TestRiderCadenceValues[index];
            userSettingsManager.SaveLocalSettingsIf(s =>
            {
                if (newCadence == s.TestRiderCadence)
                {
                    return false;
                }

                s.TestRiderCadence = newCadence;
                return true;
            });
        }

        /// <summary>
        /// Reverse lookups for the dropdowns. A value missing from the array returns 0, so the
        /// first entry is shown rather than an invalid position.
        /// </summary>
        public int GetTestRiderPowerIndex(int value)
        {
            var index = Array.IndexOf(UserSettingsDataLocal.SimulatorPowerValues, value);
            if (index == -1)
            {
                return 0;
            }

            return index;
        }

        public int GetTestRiderSpeedIndex(int value)
        {
            var index = Array.IndexOf(UserSettingsDataLocal.TestRiderSpeedValues, value);
            if (index == -1)
            {
                return 0;
            }

            return index;
        }

        public int GetTestRiderCadenceIndex(int value)
        {
            var index = Array.IndexOf(UserSettingsDataLocal.TestRiderCadenceValues, value);
            if (index == -1)
            {
                return 0;
            }

            return index;
        }

        public int GetTestRiderCountIndex(int value)
        {
            var index = Array.IndexOf(UserSettingsDataLocal.TestRiderCountValues, value);
            if (index == -1)
            {
                return 0;
            }

            return index;
        }

        /// <summary>
        /// Names are listed in value order, the order the enum-casting Update methods expect from a
        /// selected position.
        /// </summary>
        public List<string> GetPerformanceTestModeItems() => Enum.GetNames(typeof(PerformanceTestMode)).ToList();

        public List<string> GetTestRiderModeItems() => Enum.GetNames(typeof(TestRiderMode)).ToList();

        public List<string> GetTestRidersModeItems() => Enum.GetNames(typeof(TestRidersMode)).ToList();

        public List<string> GetTestRiderGenderItems() => Enum.GetNames(typeof(TestRiderGender)).ToList();

        public List<string> GetTestRiderSpeedSourceItems() => Enum.GetNames(typeof(TestRiderSpeedSource)).ToList();

        /// <summary>
        /// The value lists are rendered as plain numbers, in the same order the index-based Update
        /// and Get…Index methods read them.
        /// </summary>
        public List<string> GetTestRiderPowerItems() => UserSettingsDataLocal.SimulatorPowerValues.Select(v => v.ToString()).ToList();

        public List<string> GetTestRiderSpeedItems() => UserSettingsDataLocal.TestRiderSpeedValues.Select(v => v.ToString()).ToList();

        public List<string> GetTestRiderCadenceItems() => UserSettingsDataLocal.TestRiderCadenceValues.Select(v => v.ToString()).ToList();

        public List<string> GetTestRiderCountItems() => UserSettingsDataLocal.TestRiderCountValues.Select(v => v.ToString()).ToList();

        /// <summary>
        /// Each distance gets an " m" suffix; positions match UpdateOvertakingDistance.
        /// </summary>
        public List<string> GetOvertakingDistanceItems() => UserSettingsDataRemote.OvertakingDistances.Select(s => $"{s} m").ToList();
    }
}
