/*
 * Binds the general settings rows of the settings panel to a SettingsController. The constructor
 * looks up every control by name once. Init fills the controls through SetItemValues and then
 * wires each control to its controller update method. Set reuses the same section inside a
 * training screen and hides rows that don't apply there. Choosing the downloads folder pushes a
 * FolderSelectionScreen, takes the picked path, and pops that screen again.
 */
using Sydenor.UI.Training.Settings;
using Sydenor.UI.Workout.Training;
using System;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.Common.ScreenSystem;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.User;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Settings
{
    public class GeneralSection : SettingsSection
    {
        private readonly Button rideScreenCustomizationButton;
        private readonly Button workoutScreenCustomizationButton;
        private readonly Button menuScaleButton;
        private readonly Toggle soundsToggle;
        private readonly Button languageButton;
        private readonly Button downloadsButton;
        private readonly Label downloadsValueLabel;
        private readonly Toggle panoramaToggle;
        private readonly Toggle rideNextToggle;
        private readonly Toggle enableWarmupCooldownToggle;
        private readonly Toggle wifiSensorToggle;
        private readonly Toggle onScreenVirtualShiftingToggle;
        private readonly Toggle autoSnapshotsToggle;
        private readonly Toggle saveWarmupCooldownToggle;
        private readonly Button moreSettingsButton;
        private readonly Toggle appleHealthToggle;
        private readonly Button resetButton;

        /// <summary>
        /// Each control is looked up by its element name under root. The names must match the
        /// layout, because Init, SetItemValues and Set use these fields directly.
        /// </summary>
        public GeneralSection(VisualElement root) : base(root)
        {
            this.rideScreenCustomizationButton = root.AssertQ<Button>("RideScreenCustomizationButton");
            this.workoutScreenCustomizationButton = root.AssertQ<Button>("WorkoutScreenCustomizationButton");
            this.menuScaleButton = root.AssertQ<Button>("MenuScaleButton");
            this.soundsToggle = root.AssertQ<Toggle>("SoundsToggle");
            this.languageButton = root.AssertQ<Button>("LanguageButton");
            this.downloadsButton = root.AssertQ<Button>("DownloadsButton");
            this.downloadsValueLabel = root.AssertQ<Label>("DownloadsValue");
            this.panoramaToggle = root.AssertQ<Toggle>("PanoramaToggle");
            this.rideNextToggle = root.AssertQ<Toggle>("RideNextToggle");
            this.enableWarmupCooldownToggle = root.AssertQ<Toggle>("EnableWarmupCooldownToggle");
            this.wifiSensorToggle = root.AssertQ<Toggle>("EnableWifiSensorToggle");
            this.onScreenVirtualShiftingToggle = root.AssertQ<Toggle>("OnScreenVirtualShiftingToggle");
            this.autoSnapshotsToggle = root.AssertQ<Toggle>("AutoSnapshotsToggle");
            this.saveWarmupCooldownToggle = root.AssertQ<Toggle>("SaveWarmupCooldownToggle");
            this.moreSettingsButton = root.AssertQ<Button>("MoreSettingsButton");
            this.appleHealthToggle = root.AssertQ<Toggle>("AppleHealthToggle");
            this.resetButton = root.AssertQ<Button>("ResetSettingsButton");
        }

        public override void Init(SettingsController controller)
        {
            base.Init(controller);

            // Values are filled in before any change callbacks exist, and SetItemValues doesn't
            // notify, so filling them can't write back to the controller.
            SetItemValues();

            this.rideScreenCustomizationButton.Clicked(() =>
            {
                RouteTrainingScreen.OpenCustomizeScreen(RideScreenVariant.Route);
            });

            this.workoutScreenCustomizationButton.Clicked(() =>
            {
                UIToolkit.Training.WorkoutTrainingScreen.OpenCustomizeScreen(RideScreenVariant.Workout);
            });

            this.menuScaleButton.Clicked(() =>
            {
                OpenMenuScaleDropdown(this.menuScaleButton);
            });

            // Each toggle passes its new value straight to the matching controller update method.
            // The UI keeps no settings state of its own.
            this.soundsToggle.RegisterValueChangedCallback(evt => { controller.UpdateSoundsEnabled(evt.newValue); });

            this.languageButton.Clicked(() =>
            {
                OpenLanguageDropdown(this.languageButton);
            });

            this.downloadsButton.Clicked(OpenFolderSelectionScreen);

            this.panoramaToggle.RegisterValueChangedCallback(evt => { controller.UpdateAllowPanorama(evt.newValue); });

            this.rideNextToggle.RegisterValueChangedCallback(evt => { controller.UpdateRideNextEnabled(evt.newValue); });

            this.enableWarmupCooldownToggle.RegisterValueChangedCallback(evt =>
            {
                controller.UpdateWarmupCooldownEnabled(evt.newValue);
            });

            this.wifiSensorToggle.RegisterValueChangedCallback(
                evt => { controller.UpdateWifiSensorEnabled(evt.newValue); });

            this.onScreenVirtualShiftingToggle.RegisterValueChangedCallback(evt =>
            {
                controller.UpdateOnScreenVirtualShiftingEnabled(evt.newValue);
            });

            // Only the Downloads row is hidden here. Its button stays wired but can't be reached.
            if (!controller.CanShowDownloadsSettings)
            {
                this.Root.AssertQ("Downloads").SetDisplay(false);
            }

            this.autoSnapshotsToggle.RegisterValueChangedCallback(evt => { controller.UpdateAutomaticSnapshotsEnabled(evt.newValue); });

            this.saveWarmupCooldownToggle.RegisterValueChangedCallback(evt => { controller.UpdateSaveWarmupCooldown(evt.newValue); });

            // The Apple Health callback is registered only where the controller reports the
            // feature is available. Otherwise the row is hidden and the toggle stays unwired.
            if (controller.CanShowEnabledAppleHealth)
            {
                this.appleHealthToggle.RegisterValueChangedCallback(evt => { controller.UpdateAppleHealthEnabled(evt.newValue); });
            }
            else
            {
                this.Root.AssertQ("AppleHealth").SetDisplay(false);
            }

            // The click handler doesn't wait for OpenRidersPortalUrl. AsyncCall starts the call
            // and the handler returns at once.
            this.moreSettingsButton.Clicked(() => { controller.OpenRidersPortalUrl().AsyncCall(); });

            // Reset only opens the controller's confirmation dialog. It changes no control here.
            this.resetButton.Clicked(controller.ShowResetSettingsToDefaultDialog);
        }

        /// <summary>
        /// Refreshes every control from the controller's local, remote and app settings without
        /// firing change callbacks. It can be called again at any time to resync the display.
        /// </summary>
        public void SetItemValues()
        {
            // The label key is "SettingsDesign3UIScale" plus the enum name of the current
            // ScalingModifier. OpenMenuScaleDropdown builds the same keys, so the button text
            // matches the dropdown entry.
            this.menuScaleButton.text = I18n.Get("SettingsDesign3UIScale" + controller.UserSettingsDataLocal.ScalingModifier).ToUpper();
            this.soundsToggle.SetValueWithoutNotify(this.controller.AppSettingsData.SoundsEnabled);
            // Both the name here and the flag on the next line are looked up by the current
            // language. The name uses GetIndexForLang and the flag uses Array.IndexOf on
            // SupportedLanguages, so both assume the current language is in the supported list.
            this.languageButton.text = this.controller.SupportedLanguagesLong[this.controller.GetIndexForLang(I18n.Instance.Lang)].ToUpper();
            this.languageButton.AssertQ<VisualElement>("Flag").style.backgroundImage = new StyleBackground(Resources.Load<Sprite>(this.controller.SupportedLanguagesFlags[Array.IndexOf(SettingsController.SupportedLanguages, I18n.Instance.Lang)]));
            this.downloadsValueLabel.text = this.controller.UserSettingsDataLocal.DownloadsFolder;
            this.panoramaToggle.SetValueWithoutNotify(this.controller.UserSettingsDataRemote.AllowPanorama);
            this.rideNextToggle.SetValueWithoutNotify(this.controller.UserSettingsDataRemote.RideNextEnabled);
            this.enableWarmupCooldownToggle.SetValueWithoutNotify(this.controller.UserSettingsDataRemote.WarmupCooldownEnabled);
            this.wifiSensorToggle.SetValueWithoutNotify(this.controller.UserSettingsDataLocal.WifiSensorEnabled);
            this.onScreenVirtualShiftingToggle.SetValueWithoutNotify(this.controller.UserSettingsDataLocal.OnScreenVirtualShiftingEnabled);
            this.autoSnapshotsToggle.SetValueWithoutNotify(this.controller.UserSettingsDataLocal.AutomaticSnapshotsEnabled);
            this.saveWarmupCooldownToggle.SetValueWithoutNotify(this.controller.UserSettingsDataRemote.SaveWarmupAndCooldownActivity);
            // When Apple Health isn't available, the toggle shows off even if the stored setting
            // is true.
            this.appleHealthToggle.SetValueWithoutNotify(this.controller.CanShowEnabledAppleHealth && this.controller.UserSettingsDataLocal.AppleHealthIntegrationEnabled);
        }

        /// <summary>
        /// Sets up the section for use inside a training screen. Rows for language, downloads,
        /// warmup/cooldown, Wi-Fi sensor and Apple Health are hidden, along with the interface
        /// section, the more-settings button and the reset button. Only ride-related options stay
        /// visible.
        /// </summary>
        public void Set(TrainingScreenSettings settings)
        {
            this.Root.AssertQ("InterfaceSection").SetDisplay(false);
            this.Root.AssertQ("Language").SetDisplay(false);
            this.Root.AssertQ("Downloads").SetDisplay(false);
            this.Root.AssertQ("SaveWarmupCooldown").SetDisplay(false);
            this.Root.AssertQ("EnableWarmupCooldown").SetDisplay(false);
            this.moreSettingsButton.SetDisplay(false);
            this.resetButton.SetDisplay(false);
            this.Root.AssertQ("AppleHealth").SetDisplay(false);
            // RideNext stays visible only when the settings describe a classic ride.
            this.Root.AssertQ("RideNext").SetDisplay(settings.IsClassicRide());
            this.Root.AssertQ("EnableWifiSensor").SetDisplay(false);

            bool isVideo = settings.IsVideoRoute;
            // Panorama is shown only for a video route that isn't a workout and isn't in focus
            // mode. For example, a video workout hides it, and so does a video route in focus
            // mode.
            this.Root.AssertQ("Panorama").SetDisplay(!settings.IsWorkout() && isVideo && !settings.FocusMode);

            var featuresSection = this.Root.AssertQ("FeaturesSection");
            // The features section header is hidden when every non-label child is hidden. This
            // check must come after the Panorama row's visibility is set, or it would see a stale
            // value.
            featuresSection.SetDisplay(featuresSection.Children().Any(c => !(c is Label) && c.GetDisplay()));

            this.Root.AssertQ("AutoSnapshots").SetDisplay(isVideo && !settings.FocusMode);
            var activitySection = this.Root.AssertQ("ActivitySection");
            // The same rule applies to the activity section. It runs after AutoSnapshots is
            // updated so the check counts that row's new visibility.
            activitySection.SetDisplay(activitySection.Children().Any(c => !(c is Label) && c.GetDisplay()));
        }

        /// <summary>
        /// Links each row container to its SettingsType so that hovering a row shows the matching
        /// hint.
        /// </summary>
        protected override void InitOnHoverHints()
        {
            OnItemHover(Root.AssertQ("RideScreen"), SettingsType.RideScreenCustomization);
            OnItemHover(Root.AssertQ("WorkoutScreen"), SettingsType.WorkoutScreenCustomization);
            OnItemHover(Root.AssertQ("MenuScale"), SettingsType.MenuUiScale);
            OnItemHover(Root.AssertQ("Sounds"), SettingsType.Sounds);
            OnItemHover(Root.AssertQ("Language"), SettingsType.Language);
            OnItemHover(Root.AssertQ("Downloads"), SettingsType.Downloads);
            OnItemHover(Root.AssertQ("Panorama"), SettingsType.Panorama);
            OnItemHover(Root.AssertQ("RideNext"), SettingsType.RideNext);
            OnItemHover(Root.AssertQ("EnableWarmupCooldown"), SettingsType.EnableWarmupCooldown);
            OnItemHover(Root.AssertQ("EnableWifiSensor"), SettingsType.EnableWifiSensor);
            OnItemHover(Root.AssertQ("OnScreenVirtualShifting"), SettingsType.OnScreenVirtualShifting);
            OnItemHover(Root.AssertQ("AutoSnapshots"), SettingsType.AutoSnapshots);
            OnItemHover(Root.AssertQ("SaveWarmupCooldown"), SettingsType.SaveWarmupCooldown);
            OnItemHover(Root.AssertQ("AppleHealth"), SettingsType.AppleHealth);
        }

        /// <summary>
        /// The dropdown entries follow the declaration order of the ScalingModifier names, and the
        /// selected index is the enum value cast to int. This only lines up if the enum values are
        /// 0, 1, 2 and so on in declaration order: the third name has index 2. The last argument
        /// rebuilds the button label from the stored setting after UpdateMenuScale has run.
        /// </summary>
        private void OpenMenuScaleDropdown(Button button)
        {
            ShowDropdown(
                button,
                Enum.GetNames(typeof(ScalingModifier)).Select(x => I18n.Get("SettingsDesign3UIScale" + x)).ToList(),
                (int)this.controller.UserSettingsDataLocal.ScalingModifier,
                this.controller.UpdateMenuScale,
                _ => I18n.Get("SettingsDesign3UIScale" + controller.UserSettingsDataLocal.ScalingModifier).ToUpper()
            );
        }

        /// <summary>
        /// Picking a language doesn't switch it right away. It opens the controller's confirmation
        /// dialog, and the button label is rebuilt from I18n's current language, so it stays the
        /// same until the change is applied.
        /// </summary>
        private void OpenLanguageDropdown(Button button)
        {
            ShowDropdown(
                button,
                this.controller.SupportedLanguagesLong,
                this.controller.SupportedLanguagesFlags,
                this.controller.GetIndexForLang(I18n.Instance.Lang),
                i => { this.controller.ShowUpdateLanguageDialog(i); },
                _ => this.controller.SupportedLanguagesLong[this.controller.GetIndexForLang(I18n.Instance.Lang)].ToUpper());
        }

        /// <summary>
        /// Pushes the overlay screen, then opens the file browser. In every path the screen is
        /// popped again: after a pick or cancel in the callback, or in the catch blocks if opening
        /// fails.
        /// </summary>
        private void OpenFolderSelectionScreen()
        {
            var screen = UitkScreensManager.Instance.InstantiateScreen<FolderSelectionScreen>();
            Screens.Push(screen);

            try
            {
                screen.ShowFileBrowser(folderPath =>
                {
                    // A null from cancel or an empty path is ignored, and so is a folder that no
                    // longer exists. Only an existing directory updates both the controller and
                    // the label.
                    if (!string.IsNullOrEmpty(folderPath) && Directory.Exists(folderPath))
                    {
                        this.controller.UpdateDownloadsFolder(folderPath);
                        this.downloadsValueLabel.text = folderPath;
                    }

                    Screens.Pop(screen);
                });
            }
            catch (UnauthorizedAccessException)
            {
                Screens.Pop(screen);

                if (this.ParentScreen != null)
                {
                    var dialog = new SimpleUitkDialog(I18n.Get("SettingsDownloadsPermissionRequiredDialogTitle"), I18n.Get("SettingsDownloadsPermissionRequiredDialogMessage"),
                        new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Default, I18n.General.Get("okButton"))
                    );
                    this.ParentScreen.ShowDialog(dialog, true);
                }
            }
            catch (Exception)
            {
                Screens.Pop(screen);
            }
        }
    }
}
