/*
 * Desktop settings screen. It supplies the desktop title and settings views, fixes the scroll view
 * at 500 wide, and builds a navigation map over the settings controls. The map is rebuilt whenever
 * the settings view's controller calls NavigationInit, and after reality-level or
 * workout-instruction settings are hidden. Layout sizes the scroll view, then starts
 * LayoutInNextFrame so the content height is read after the controls have laid out.
 * Controller.Workout decides both the scroll height and which controls enter the map.
 */
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Title;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu.Settings
{
    public class SettingsScreenDesktop : SettingsScreenBase
    {
        /// <summary>
        /// Added in Initialize before NavigationInit is assigned, so it exists whenever
        /// UpdateNavigation can be triggered.
        /// </summary>
        private UINavigation navigation;

        protected override TitleViewBase CreateTitleView()
        {
            return Create<TitleViewDesktop>(transform);
        }

        protected override SettingsViewBase CreateSettingsView()
        {
            // Parented under the scroll view's content so the settings scroll inside it.
            var view = Create<SettingsViewDesktop>(settingsScrollView.Content.transform);

            return view;
        }

        protected override void Initialize()
        {
            base.Initialize();

            navigation = AddComponent<UINavigation>();

            navigation.ListLeftUpOverScroll = new Vector2(-128f, -128f);
            navigation.ListRightDownOverScroll = new Vector2(80f, 80f);

            // Lets the settings view's controller request a rebuild of the navigation map.
            settingsView.Controller.NavigationInit = () => { UpdateNavigation(); };
        }

        public override void HideRealityLevelSettings()
        {
            base.HideRealityLevelSettings();
            // Hiding a setting changes the shown controls, so the map is rebuilt; the base call
            // runs first so the view has already changed.
            UpdateNavigation();
        }

        public override void HideWorkoutInstructionSettings()
        {
            base.HideWorkoutInstructionSettings();
            UpdateNavigation();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            settingsScrollView.Width = 500;
            // A workout screen uses a fixed list height of 356. Otherwise the list fills the
            // screen height less 192, for example 888 on a 1080-high screen.
            settingsScrollView.Height = Controller.Workout ? 356 : Height - 192;
            settingsScrollView.Layout();
            // The content width is set after the scroll view's own layout so that it matches the
            // final 500 width.
            settingsScrollView.Content.Width = settingsScrollView.Width;

            // Each layout pass starts a fresh coroutine, so the content height is recomputed after
            // every layout.
            StartCoroutine(LayoutInNextFrame());
        }

        private void UpdateNavigation()
        {
            var navigationIsEnabled = navigation.enabled;
            // No map is built while the component is disabled.
            if (navigationIsEnabled == false) return;

            // Clearing first drops nodes from the previous build, so repeated calls from
            // NavigationInit and the Hide overrides do not pile up entries.
            navigation.Clear();

            // The close button anchors the map in both branches. Every control's Right leads back
            // to it, stepping Down from the last control wraps to it, and it becomes the default
            // selection.
            Node node;
            // Outside workouts the full list is mapped; the else branch maps a shorter workout
            // list.
            if (Controller.Workout == false)
            {
                node = navigation.Add(titleView.CloseButton.ButtonComponent);

                var navPowerUnit = navigation.Add(settingsView.PowerUnitDropdown.ButtonComponent);
                var navAutoPause = navigation.Add(settingsView.AutoPauseToggle.ToggleComponent);
                var navSaveWarmupCooldown = navigation.Add(settingsView.SaveWarmupCooldownToggle.ToggleComponent);
                var navCameraDistance = navigation.Add(settingsView.RiderCameraDistanceDropdown.ButtonComponent);
                var navGpuOptions = navigation.Add(settingsView.GraphicsQualityDropdown.ButtonComponent);
                var navVideoQuality = navigation.Add(settingsView.VideoQualityDropdown.ButtonComponent);
                // Controls that may be absent are added only when the object exists or when the
                // controller flag that allows them is set. Otherwise their node is null, and the
                // links below skip over null nodes.
                var navVideoHardwareAcceleration = settingsView.VideoHWAccelerationToggle != null
                    ? navigation.Add(settingsView.VideoHWAccelerationToggle.ToggleComponent)
                    : null;
                var navUiScale = navigation.Add(settingsView.MenuScaleDropdown.ButtonComponent);
                var navUIScale = navigation.Add(settingsView.UIScaleDropdown.ButtonComponent);
                var navDrafting = navigation.Add(settingsView.DraftingDropdown.ButtonComponent);
                var navHideNetRides = navigation.Add(settingsView.HideNetRidesToggle.ToggleComponent);
                var navShowLabels = navigation.Add(settingsView.ShowRiderLabelsToggle.ToggleComponent);
                var navShowAltitude = navigation.Add(settingsView.ShowDetailAltitudeChartToggle.ToggleComponent);
                var navShowNearby = navigation.Add(settingsView.ShowNearbyListToggle.ToggleComponent);
                var navShowSplitInfo = navigation.Add(settingsView.ShowSplitInfoToggle.ToggleComponent);
                var navSounds = navigation.Add(settingsView.EnableSoundsToggle.ToggleComponent);
                var navPanorama = navigation.Add(settingsView.AllowPanoramaToggle.ToggleComponent);
                var navLiveSegments = navigation.Add(settingsView.EnableLiveSegmentsToggle.ToggleComponent);
                var navAutomacticCameraModeSwitch =
                    navigation.Add(settingsView.EnableAutoCameraModeSwitchToggle.ToggleComponent);
                var navWorkoutInstructions = settingsView.ShowWorkoutInstructionsToggle != null
                    ? navigation.Add(settingsView.ShowWorkoutInstructionsToggle.ToggleComponent)
                    : null;
                var navLanguage = settingsView.LanguageDropdown != null
                    ? navigation.Add(settingsView.LanguageDropdown.ButtonComponent)
                    : null;
                var navRealityLevel = settingsView.RealityLevelDropdown != null
                    ? navigation.Add(settingsView.RealityLevelDropdown.ButtonComponent)
                    : null;
                // The bike-source toggle is read only when CanChangeBikeSource is set, so it is
                // not touched otherwise; the simulator, debug, route-hash and snapshot entries
                // follow the same pattern.
                var navGhostRidersBike = settingsView.Controller.CanChangeBikeSource
                    ? navigation.Add(settingsView.UseGlobalBikeToggle.ToggleComponent)
                    : null;
                var navGhostRidersCount = settingsView.GhostRiderCountDropdown != null
                    ? navigation.Add(settingsView.GhostRiderCountDropdown.ButtonComponent)
                    : null;
                var navSimulatorEnabled = settingsView.Controller.CanUseSimulators
                    ? navigation.Add(settingsView.SimulatorEnabledToggle.ToggleComponent)
                    : null;
                var navSimulatorPower = settingsView.Controller.CanUseSimulators
                    ? navigation.Add(settingsView.SimulatorPowerDropdown.ButtonComponent)
                    : null;
                var navSimulatorConstPower = settingsView.Controller.CanUseSimulators
                    ? navigation.Add(settingsView.SimulatorConstantPowerToggle.ToggleComponent)
                    : null;
                var navDebugViews = settingsView.Controller.CanShowDebugViews
                    ? navigation.Add(settingsView.ShowDebugViewsToggle.ToggleComponent)
                    : null;
                var navShowRouteHash = settingsView.Controller.CanShowRouteHash
                    ? navigation.Add(settingsView.ShowRouteHashToggle.ToggleComponent)
                    : null;
                var navEnableRideNext = navigation.Add(settingsView.EnableRideNextToggle.ToggleComponent);
                var navEnableAutoSnapshot = settingsView.Controller.CanShowAutomaticSnapshotSettings
                    ? navigation.Add(settingsView.EnableAutomaticSnapshotsToggle.ToggleComponent)
                    : null;
                var navEnableKudos = navigation.Add(settingsView.EnableKudosToggle.ToggleComponent);

                // This is the Up target for the close button: the first non-null control counted
                // from the end of the list, so Up from the top wraps to the bottom.
                Node bottom = navEnableKudos ?? navEnableAutoSnapshot ?? navEnableRideNext ??
                    navShowRouteHash ??
                    navDebugViews ??
                    navGhostRidersBike ?? navRealityLevel ?? navLanguage ?? navAutomacticCameraModeSwitch;

                // The close button's Left and Down both go to the first setting: power unit when
                // present, else auto-pause.
                node.Left(navPowerUnit ?? navAutoPause).Down(navPowerUnit ?? navAutoPause).Up(bottom);
                // Each following statement links one control. Right goes back to the close button,
                // Down goes to the next present control and Up to the previous one. The ?.
                // operator skips wiring an absent control, and the ?? chains pick the nearest
                // present neighbour.
                navPowerUnit?.Right(node).Down(navAutoPause).Up(node);
                navAutoPause.Right(node).Down(navSaveWarmupCooldown).Up(navPowerUnit ?? node);
                navSaveWarmupCooldown.Right(node).Down(navCameraDistance).Up(navAutoPause);
                navCameraDistance.Right(node).Down(navGpuOptions).Up(navSaveWarmupCooldown);
                navGpuOptions.Right(node).Down(navVideoQuality).Up(navCameraDistance);
                // Example: without a hardware-acceleration toggle, video quality goes Down to the
                // menu scale dropdown, and menu scale goes Up to video quality.
                navVideoQuality.Right(node).Down(navVideoHardwareAcceleration ?? navUiScale)
                    .Up(navGpuOptions);
                navVideoHardwareAcceleration?.Right(node).Down(navUiScale).Up(navVideoQuality);
                navUiScale.Right(node).Down(navUIScale).Up(navVideoHardwareAcceleration ?? navVideoQuality);
                // navUiScale holds the menu scale dropdown and navUIScale holds the UI scale
                // dropdown; the two names differ only in letter case.
                navUIScale.Right(node).Down(navDrafting ?? navHideNetRides ?? navShowLabels).Up(navUiScale);
                navDrafting?.Right(node).Down(navHideNetRides).Up(navUIScale);
                navHideNetRides?.Right(node).Down(navShowLabels).Up(navDrafting ?? navVideoQuality);
                navShowLabels.Right(node).Down(navShowAltitude).Up(navHideNetRides);
                navShowAltitude.Right(node).Down(navShowNearby).Up(navShowLabels);
                navShowNearby.Right(node).Down(navShowSplitInfo).Up(navShowAltitude);
                navShowSplitInfo.Right(node).Down(navSounds).Up(navShowNearby);
                navSounds.Right(node).Down(navPanorama).Up(navShowSplitInfo);
                navPanorama.Right(node).Down(navLiveSegments ?? navAutomacticCameraModeSwitch).Up(navSounds);
                navLiveSegments?.Right(node).Down(navAutomacticCameraModeSwitch).Up(navPanorama);
                // From here on, each Down chain lists the later optional controls in order, so
                // Down reaches the next one that exists. For example, with workout instructions,
                // language and reality level absent and bike-source changes disallowed, the
                // camera-mode switch goes Down to the ghost rider count.
                navAutomacticCameraModeSwitch.Right(node)
                    .Down(navWorkoutInstructions ?? navLanguage ?? navRealityLevel ??
                        navGhostRidersBike ?? navGhostRidersCount ?? navSimulatorEnabled)
                    .Up(navLiveSegments ?? navPanorama);
                navWorkoutInstructions?.Right(node)
                    .Down(navLanguage ?? navRealityLevel ?? navGhostRidersBike ?? navGhostRidersCount ??
                        navSimulatorEnabled).Up(navAutomacticCameraModeSwitch);
                navLanguage?.Right(node)
                    .Down(navRealityLevel ?? navGhostRidersBike ?? navGhostRidersCount ?? navSimulatorEnabled)
                    .Up(navWorkoutInstructions ?? navAutomacticCameraModeSwitch);
                navRealityLevel?.Right(node).Down(navGhostRidersBike ?? navGhostRidersCount ?? navSimulatorEnabled)
                    .Up(navLanguage ?? navAutomacticCameraModeSwitch);
                navGhostRidersBike?.Right(node).Down(navGhostRidersCount ?? navSimulatorEnabled)
                    .Up(navRealityLevel ?? navLanguage ?? navAutomacticCameraModeSwitch);
                // This Down chain can fall through all remaining controls to node, wrapping to the
                // close button when nothing below is present.
                navGhostRidersCount?.Right(node)
                    .Down(navSimulatorEnabled ?? navSimulatorPower ?? navSimulatorConstPower ?? navDebugViews ??
                        navShowRouteHash ?? navEnableRideNext ?? navEnableAutoSnapshot ?? navEnableKudos ?? node)
                    .Up(navGhostRidersBike ?? navRealityLevel ?? navLanguage ?? navAutomacticCameraModeSwitch);
                navSimulatorEnabled?.Right(node)
                    .Down(navSimulatorPower ?? navSimulatorConstPower ?? navDebugViews ?? navShowRouteHash ??
                        navEnableRideNext ?? navEnableAutoSnapshot ?? navEnableKudos ?? node)
                    .Up(navGhostRidersCount ?? navGhostRidersBike ?? navRealityLevel ?? navLanguage ??
                        navAutomacticCameraModeSwitch);
                navSimulatorPower?.Right(node)
                    .Down(navSimulatorConstPower ?? navDebugViews ?? navShowRouteHash ?? navEnableRideNext ??
                        navEnableAutoSnapshot ?? navEnableKudos ?? node)
                    .Up(navSimulatorEnabled ?? navGhostRidersCount ?? navGhostRidersBike ?? navRealityLevel ??
                        navLanguage ?? navAutomacticCameraModeSwitch);
                navSimulatorConstPower?.Right(node)
                    .Down(navDebugViews ?? navShowRouteHash ?? navEnableRideNext ?? navEnableAutoSnapshot ??
                        navEnableKudos ?? node)
                    .Up(navSimulatorPower ?? navSimulatorEnabled ?? navGhostRidersCount ?? navGhostRidersBike ??
                        navRealityLevel ?? navLanguage ?? navAutomacticCameraModeSwitch);
                navDebugViews?.Right(node)
                    .Down(navShowRouteHash ?? navEnableRideNext ?? navEnableAutoSnapshot ?? navEnableKudos ?? node)
                    .Up(navSimulatorConstPower ?? navSimulatorPower ?? navSimulatorEnabled ?? navGhostRidersCount ??
                        navGhostRidersBike ?? navRealityLevel ?? navLanguage ?? navAutomacticCameraModeSwitch);
                navShowRouteHash?.Right(node).Down(navEnableRideNext ?? navEnableAutoSnapshot ?? navEnableKudos ?? node)
                    .Up(navDebugViews ?? navSimulatorConstPower ?? navSimulatorPower ?? navSimulatorEnabled ??
                        navGhostRidersCount ?? navGhostRidersBike ?? navRealityLevel ?? navLanguage ??
                        navAutomacticCameraModeSwitch);
                navEnableRideNext?.Right(node).Down(navEnableAutoSnapshot ?? navEnableKudos ?? node)
                    .Up(navShowRouteHash ?? navDebugViews ?? navSimulatorConstPower ?? navSimulatorPower ??
                        navSimulatorEnabled ?? navGhostRidersCount ?? navGhostRidersBike ?? navRealityLevel ??
                        navLanguage ?? navAutomacticCameraModeSwitch);
                navEnableAutoSnapshot?.Right(node).Down(navEnableKudos ?? node)
                    .Up(navEnableRideNext ?? navShowRouteHash ?? navDebugViews ?? navSimulatorConstPower ??
                        navSimulatorPower ?? navSimulatorEnabled ?? navGhostRidersCount ?? navGhostRidersBike ??
                        navRealityLevel ?? navLanguage ?? navAutomacticCameraModeSwitch);
                // Down from the last control wraps to the close button, closing the loop that
                // bottom opens from the top.
                navEnableKudos?.Right(node).Down(node)
                    .Up(navEnableAutoSnapshot ?? navEnableRideNext ?? navShowRouteHash ?? navDebugViews ??
                        navSimulatorConstPower ??
                        navSimulatorPower ?? navSimulatorEnabled ?? navGhostRidersCount ?? navGhostRidersBike ??
                        navRealityLevel ?? navLanguage ?? navAutomacticCameraModeSwitch);
            }
            else
            {
                // Workout branch: a shorter list that starts at auto-pause, which here is itself
                // optional.
                node = navigation.Add(titleView.CloseButton.ButtonComponent);

                var navAutoPause = settingsView.AutoPauseToggle != null
                    ? navigation.Add(settingsView.AutoPauseToggle.ToggleComponent)
                    : null;
                var navCameraDistance = navigation.Add(settingsView.RiderCameraDistanceDropdown.ButtonComponent);
                var navGpuOptions = navigation.Add(settingsView.GraphicsQualityDropdown.ButtonComponent);
                var navVideoQuality = navigation.Add(settingsView.VideoQualityDropdown.ButtonComponent);
                var navVideoHardwareAcceleration = settingsView.VideoHWAccelerationToggle != null
                    ? navigation.Add(settingsView.VideoHWAccelerationToggle.ToggleComponent)
                    : null;
                var navUiScale = navigation.Add(settingsView.MenuScaleDropdown.ButtonComponent);
                var navShowLabels = navigation.Add(settingsView.ShowRiderLabelsToggle.ToggleComponent);
                var navPanorama = navigation.Add(settingsView.AllowPanoramaToggle.ToggleComponent);
                var navGhostRidersCount = settingsView.GhostRiderCountDropdown != null
                    ? navigation.Add(settingsView.GhostRiderCountDropdown.ButtonComponent)
                    : null;
                var navSimulatorEnabled = settingsView.Controller.CanUseSimulators
                    ? navigation.Add(settingsView.SimulatorEnabledToggle.ToggleComponent)
                    : null;
                var navSimulatorPower = settingsView.Controller.CanUseSimulators
                    ? navigation.Add(settingsView.SimulatorPowerDropdown.ButtonComponent)
                    : null;
                var navSimulatorConstPower = settingsView.Controller.CanUseSimulators
                    ? navigation.Add(settingsView.SimulatorConstantPowerToggle.ToggleComponent)
                    : null;
                var navDebugViews = settingsView.Controller.CanShowDebugViews
                    ? navigation.Add(settingsView.ShowDebugViewsToggle.ToggleComponent)
                    : null;
                var navShowRouteHash = settingsView.Controller.CanShowRouteHash
                    ? navigation.Add(settingsView.ShowRouteHashToggle.ToggleComponent)
                    : null;
                var navEnableAutoSnapshot = settingsView.Controller.CanShowAutomaticSnapshotSettings
                    ? navigation.Add(settingsView.EnableAutomaticSnapshotsToggle.ToggleComponent)
                    : null;
                var navEnableKudos = navigation.Add(settingsView.EnableKudosToggle.ToggleComponent);

                // In workout mode, the close button's Up target is the first present control
                // counted from the bottom.
                Node bottom = navEnableKudos ?? navEnableAutoSnapshot ?? navShowRouteHash ?? navDebugViews ??
                    navSimulatorPower ?? navSimulatorEnabled ?? navGhostRidersCount ?? navPanorama;

                // Down from the close button goes to auto-pause, or to camera distance when
                // auto-pause is absent.
                node.Left(navAutoPause).Down(navAutoPause ?? navCameraDistance).Up(bottom);
                navAutoPause?.Right(node).Up(node).Down(navCameraDistance);
                navCameraDistance.Right(node).Up(navAutoPause ?? node).Down(navGpuOptions);
                navGpuOptions.Right(node).Up(navCameraDistance).Down(navVideoQuality);
                navVideoQuality.Right(node).Up(navGpuOptions).Down(navVideoHardwareAcceleration ?? navUiScale);
                navVideoHardwareAcceleration?.Right(node).Up(navVideoQuality).Down(navUiScale);
                navUiScale.Right(node).Down(navShowLabels).Up(navVideoHardwareAcceleration ?? navVideoQuality);
                navShowLabels.Right(node).Up(navUiScale).Down(navPanorama);
                // Panorama goes Down to the first present later control, wrapping to the close
                // button if none remain.
                navPanorama.Right(node)
                    .Up(navShowLabels).Down(navGhostRidersCount ?? navSimulatorEnabled ?? navSimulatorPower ??
                        navShowRouteHash ?? navEnableAutoSnapshot ?? navEnableKudos ?? node);
                navGhostRidersCount?.Right(node).Up(navPanorama).Down(navSimulatorEnabled ?? navSimulatorPower ??
                     navDebugViews ?? navShowRouteHash ?? navEnableAutoSnapshot ?? navEnableKudos ?? node);
                navSimulatorEnabled?.Right(node).Down(navSimulatorPower ?? navDebugViews ??
                     navShowRouteHash ?? navEnableAutoSnapshot ?? navEnableKudos ?? node)
                    .Up(navGhostRidersCount ?? navPanorama);
                navSimulatorPower?.Right(node).Down(navSimulatorConstPower).Up(navSimulatorEnabled ?? navGhostRidersCount ?? navPanorama);
                navSimulatorConstPower?.Right(node).Down(navDebugViews ?? navShowRouteHash ?? navEnableAutoSnapshot ?? navEnableKudos ?? node)
                    .Up(navSimulatorPower);
                navDebugViews?.Right(node).Down(navShowRouteHash ?? navEnableAutoSnapshot ?? navEnableKudos ?? node)
                    .Up(navSimulatorConstPower ?? navSimulatorEnabled ?? navGhostRidersCount ?? navPanorama);
                navShowRouteHash?.Right(node).Down(navEnableAutoSnapshot ?? navEnableKudos ?? node).Up(navDebugViews ??
                    navSimulatorConstPower ?? navSimulatorEnabled ?? navGhostRidersCount ??
                    navPanorama);
                navEnableAutoSnapshot?.Right(node).Down(navEnableKudos ?? node).Up(navShowRouteHash ?? navDebugViews ??
                     navSimulatorConstPower ?? navSimulatorEnabled ?? navGhostRidersCount ??
                     navPanorama);
                navEnableKudos?.Right(node).Down(node)
                    .Up(navEnableAutoSnapshot ?? navShowRouteHash ?? navDebugViews ??
                        navSimulatorPower ?? navSimulatorEnabled ?? navGhostRidersCount ??
                        navPanorama);
            }

            // The close button becomes the default selection, and UpdateTopology runs only after
            // all links are set.
            navigation.Default = node;
            navigation.UpdateTopology();
        }
    }
}
