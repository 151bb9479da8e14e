using Sydenor.Backend.Translation;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Training.Drafting;
using PeldaRia.UI;
using PeldaRia.UI.Dropdown;
using UnityEngine;
using UnityEngine.UI;
using Factories = Sydenor.UI.Common.Factories;

namespace Sydenor.UI.Menu.Settings
{
    /// <summary>
    /// Abstract base view for the settings screen; the only member a subclass must provide is
    /// GetGridCellSize, which sets the size of every label and control cell in the grid.
    /// </summary>
    public abstract class SettingsViewBase : global::PeldaRia.UI.UIView
    {
        /// <summary>
        /// Parent of every setting row; its GridLayoutGroup places children left to right in two
        /// columns, so creation order decides which label sits beside which control.
        /// </summary>
        UIRect routeSettings;
        /// <summary>
        /// Grid on routeSettings; LayoutChildren configures it through SetGridLayoutParameters.
        /// </summary>
        GridLayoutGroup routeSettingsLayout;
        /// <summary>
        /// Vertical layout on this view that stacks the heading label above the routeSettings grid.
        /// </summary>
        VerticalLayoutGroup layout;
        UILabel routeSettingsLabel;
        UILabel powerUnitLabel;
        /// <summary>
        /// Public controls are exposed so other code can read and drive them. Optional ones stay
        /// null when their Can* flag was false during Initialize, and the Hide* methods set some of
        /// them back to null.
        /// </summary>
        public UIDropdown PowerUnitDropdown;
        UILabel routeAutoPauseLabel;
        public Common.UISwitch AutoPauseToggle;
        UILabel saveWarmupCooldownLabel;
        public Common.UISwitch SaveWarmupCooldownToggle;
        UILabel riderCameraDistanceLabel;
        public UIDropdown RiderCameraDistanceDropdown;
        UILabel graphicsQualityLabel;
        public UIDropdown GraphicsQualityDropdown;
        UILabel videoQualityLabel;
        public UIDropdown VideoQualityDropdown;
        UILabel videoHWAccelerationLabel;
        public Common.UISwitch VideoHWAccelerationToggle;
        UILabel menuScaleLabel;
        public UIDropdown MenuScaleDropdown;
        UILabel uiScaleLabel;
        public UIDropdown UIScaleDropdown;
        UILabel languageLabel;
        public UIDropdown LanguageDropdown;
        UILabel draftingLabel;
        public UIDropdown DraftingDropdown;
        UILabel showRiderLabelsLabel;
        public Common.UISwitch ShowRiderLabelsToggle;
        UILabel showDetailAltitudeChartLabel;
        public Common.UISwitch ShowDetailAltitudeChartToggle;
        UILabel showNearbyListLabel;
        public Common.UISwitch ShowNearbyListToggle;
        UILabel showSplitInfoLabel;
        public Common.UISwitch ShowSplitInfoToggle;
        UILabel enableSoundsLabel;
        public Common.UISwitch EnableSoundsToggle;
        UILabel allowPanoramaLabel;
        public Common.UISwitch AllowPanoramaToggle;
        UILabel enableLiveSegmentsLabel;
        public Common.UISwitch EnableLiveSegmentsToggle;
        UILabel enableAutoCameraModeSwitchLabel;
        public Common.UISwitch EnableAutoCameraModeSwitchToggle;
        UILabel realityLevelLabel;
        public UIDropdown RealityLevelDropdown;
        UILabel useGlobalBikeLabel;
        public Common.UISwitch UseGlobalBikeToggle;
        UILabel showWorkoutInstructionsLabel;
        public Common.UISwitch ShowWorkoutInstructionsToggle;
        UILabel simulatorEnabledLabel;
        public Common.UISwitch SimulatorEnabledToggle;
        UILabel simulatorPowerLabel;
        public UIDropdown SimulatorPowerDropdown;
        UILabel simulatorConstantPowerLabel;
        public Common.UISwitch SimulatorConstantPowerToggle;
        UILabel showDebugViewsLabel;
        public Common.UISwitch ShowDebugViewsToggle;
        UILabel showRouteHashLabel;
        public Common.UISwitch ShowRouteHashToggle;
        UILabel ghostRiderCountLabel;
        public UIDropdown GhostRiderCountDropdown;
        UILabel enableRideNextLabel;
        public Common.UISwitch EnableRideNextToggle;
        UILabel enableAutomaticSnapshotsLabel;
        public Common.UISwitch EnableAutomaticSnapshotsToggle;
        UILabel enableKudosLabel;
        public Common.UISwitch EnableKudosToggle;
        UILabel hideNetRidesLabel;
        public Common.UISwitch HideNetRidesToggle;

        /// <summary>
        /// Created in Awake and used for the rest of the view's life; Initialize reads its flags
        /// and binds listeners to this instance.
        /// </summary>
        public SettingsViewController Controller { get; private set; }

        /// <summary>
        /// base.Awake runs first, then the controller is added as a component on the same object,
        /// before anything in this class reads Controller.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // Initialize calls Controller.CanShowVideoHWAcceleration and similar flags without a
            // null check, so Controller has to be set before Initialize builds the rows.
            Controller = AddComponent<SettingsViewController>();
        }

        /// <summary>
        /// Builds every row in a fixed order, and that order is the visual order in the grid:
        /// heading, then label/control pairs. Optional rows are created only when the matching
        /// Controller flag is true. Row fields for rows that are skipped stay null, and the null
        /// checks in LayoutChildren and in the setters rely on that.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // Stored in a field because LayoutChildren sets its spacing and padding later.
            layout = AddComponent<VerticalLayoutGroup>();

            // Sizing to the preferred size on both axes makes the view grow or shrink with its
            // content. Removing rows later shrinks the panel rather than leaving gaps.
            var contentSizeFitter = AddComponent<ContentSizeFitter>();
            contentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            contentSizeFitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

            // The heading is a direct child of this view, not of the grid, so the vertical layout
            // places it above the grid and it takes no grid cell. The 25 is passed to the label
            // factory in the heading's creation only.
            routeSettingsLabel = Factories.LabelFactory.Create(transform, I18n.Settings.Get("settingsRouteSettingsLabel"), 25);
            routeSettingsLabel.name = "routeSettingsLabel";
            routeSettingsLabel.Color = Colors.White;

            // Every later row is parented to routeSettings.transform, which makes it a cell of the
            // two-column grid.
            routeSettings = UIRect.Create<UIRect>(transform, "routeSettings");

            routeSettingsLayout = routeSettings.AddComponent<GridLayoutGroup>();
            routeSettingsLayout.name = "routeSettingsLayout";

            // First grid cell (left column, first row). Each label is immediately followed by its
            // control, and this pairing is what keeps labels in the left column.
            powerUnitLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsPowerUnitLabel"));
            powerUnitLabel.name = "powerUnitLabel";
            powerUnitLabel.Color = Colors.White;


            PowerUnitDropdown = Factories.DropdownFactory.Create(routeSettings.transform, "PowerUnitDropdown", ButtonSize.Plain);
            // The dropdown index is cast straight to PowerUnit, so the items passed to
            // SetPowerUnitItems must follow the enum's numeric order. For example, if index 1 is
            // selected, the controller receives (PowerUnit)1.
            PowerUnitDropdown.OnValueChanged.AddListener(
                (i) =>
                {
                    Controller.UpdatePowerUnit((PowerUnit)i);
                }
            );

            routeAutoPauseLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsAutoPauseLabel"));
            routeAutoPauseLabel.name = "routeAutoPauseLabel";
            routeAutoPauseLabel.Color = Colors.White;

            // Switches sit inside a holder UIRect so that the holder, not the switch, is the grid
            // cell. LayoutChildren then positions the switch inside that cell, and the removal
            // methods destroy the holder (transform.parent) to drop the whole cell.
            var toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "AutoPauseToggleContainer");
            AutoPauseToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "AutoPauseToggle");

            AutoPauseToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.UpdateAutoPause(isOn);
                }
            );

            saveWarmupCooldownLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsSaveWarmupCooldown"));
            saveWarmupCooldownLabel.name = "saveWarmupCooldownLabel";
            saveWarmupCooldownLabel.Color = Colors.White;

            toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "SaveWarmupCooldownToggleContainer");
            SaveWarmupCooldownToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "SaveWarmupCooldownToggle");

            SaveWarmupCooldownToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.UpdateSaveWarmupCooldown(isOn);
                }
            );

            riderCameraDistanceLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsCameraDistanceLabel"));
            riderCameraDistanceLabel.name = "riderCameraDistanceLabel";
            riderCameraDistanceLabel.Color = Colors.White;

            RiderCameraDistanceDropdown = Factories.DropdownFactory.Create(routeSettings.transform, "RiderCameraDistanceDropdown", ButtonSize.Plain);
            // Same index-to-enum rule as the power unit dropdown: item i must correspond to
            // (RiderCameraDistance)i.
            RiderCameraDistanceDropdown.OnValueChanged.AddListener(
                (i) =>
                {
                    Controller.UpdateRiderCameraDistance((RiderCameraDistance)i);
                }
            );

            graphicsQualityLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsGraphicsQualityLabel"));
            graphicsQualityLabel.name = "graphicsQualityLabel";
            graphicsQualityLabel.Color = Colors.White;

            GraphicsQualityDropdown = Factories.DropdownFactory.Create(routeSettings.transform, "GraphicsQualityDropdown", ButtonSize.Plain);
            // Method-group listener: the dropdown's int value goes to the controller unchanged, so
            // the controller interprets the index.
            GraphicsQualityDropdown.OnValueChanged.AddListener(Controller.UpdateGraphicsQuality);

            videoQualityLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsPrefferedVideoQualityLabel"));
            videoQualityLabel.name = "videoQualityLabel";
            videoQualityLabel.Color = Colors.White;

            VideoQualityDropdown = Factories.DropdownFactory.Create(routeSettings.transform, "VideoQualityDropdown", ButtonSize.Plain);
            VideoQualityDropdown.OnValueChanged.AddListener(Controller.UpdateVideoQuality);

            // If the flag is false, neither the label nor the switch is created, so no grid cells
            // are used, VideoHWAccelerationToggle stays null, and SetVideoHWAcceleration does
            // nothing.
            if (Controller.CanShowVideoHWAcceleration)
            {
                videoHWAccelerationLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsVideoHWAccelerationLabel"));
                videoHWAccelerationLabel.name = "videoHWAccelerationLabel";
                videoHWAccelerationLabel.Color = Colors.White;


                // This holder gets a null name, unlike most others; it still serves as the grid
                // cell for the switch.
                toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, null);
                VideoHWAccelerationToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "VideoHWAccelerationToggle");

                VideoHWAccelerationToggle.OnValueChanged.AddListener(
                    (isOn) =>
                    {
                        Controller.UpdateVideoHWAcceleration(isOn);
                    }
                );
            }


            // This label and the one for UIScale use I18n.Get directly instead of the
            // I18n.Settings group used by most rows.
            menuScaleLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Get("SettingsDesign3UIScale"));
            menuScaleLabel.name = "menuScaleLabel";
            menuScaleLabel.Color = Colors.White;

            MenuScaleDropdown = Factories.DropdownFactory.Create(routeSettings.transform, "MenuScaleDropdown", ButtonSize.Plain);
            MenuScaleDropdown.OnValueChanged.AddListener(Controller.UpdateMenuScale);

            uiScaleLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Get("SettingsLegacyUIScale"));
            uiScaleLabel.name = "uiScaleLabel";
            uiScaleLabel.Color = Colors.White;

            UIScaleDropdown = Factories.DropdownFactory.Create(routeSettings.transform, "UIScaleDropdown", ButtonSize.Plain);
            // Unlike the other dropdowns, this one is filled and selected here from the controller
            // rather than through a public setter. It is done before the listener is added below,
            // so setting the initial index does not run that listener.
            UIScaleDropdown.SetItems(Controller.UIScaleItems);
            UIScaleDropdown.SelectedIndex = Controller.UiScaleIndex;
            UIScaleDropdown.OnValueChanged.AddListener(
                (index) =>
                {
                    // The new index is written straight to the controller's UiScaleIndex property
                    // rather than through an Update* method.
                    Controller.UiScaleIndex = index;
                }
            );

            draftingLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsDraftingLabel"));
            draftingLabel.name = "draftingLabel";
            draftingLabel.Color = Colors.White;

            DraftingDropdown = Factories.DropdownFactory.Create(routeSettings.transform, "DraftingDropdown", ButtonSize.Plain);
            DraftingDropdown.OnValueChanged.AddListener(
                (i) => {

                    // The dropdown index looks up the display unit in
                    // UserSettingsDataLocal.DraftingDisplayUnitsVales, so the items given to
                    // SetDraftingItems must be in the same order as that array. For example, index
                    // 2 selects DraftingDisplayUnitsVales[2]. An index past the array's end would
                    // throw here.
                    DraftingDisplayUnit draftingDisplayUnit = Sydenor.Backend.User.Settings.UserSettingsDataLocal.DraftingDisplayUnitsVales[i];
                    Controller.UpdateDrafting(draftingDisplayUnit);
                }
            );

            hideNetRidesLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsHideNetRidersLabel"));
            hideNetRidesLabel.name = "hideNetRidesLabel";
            hideNetRidesLabel.Color = Colors.White;

            // The hide-net-rides switch gets no listener here; InitializeHideNetRidesToggle sets
            // its value and connects it to the controller later.
            toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "HideNetRidesToggleContainer");
            HideNetRidesToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "HideNetRidesToggle");

            showRiderLabelsLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("showRiderLabels"));
            showRiderLabelsLabel.name = "showRiderLabelsLabel";
            showRiderLabelsLabel.Color = Colors.White;

            // Holders created without a name argument still become grid cells; only the GameObject
            // name differs.
            toggleHolder = UIRect.Create<UIRect>(routeSettings.transform);
            ShowRiderLabelsToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "ShowRiderLabelsToggle");

            ShowRiderLabelsToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.UpdateShowRiderLabels(isOn);
                }
            );

            showDetailAltitudeChartLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsShowDetailAltitudeChartLabel"));
            showDetailAltitudeChartLabel.name = "showDetailAltitudeChartLabel";
            showDetailAltitudeChartLabel.Color = Colors.White;

            toggleHolder = UIRect.Create<UIRect>(routeSettings.transform);
            ShowDetailAltitudeChartToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "ShowDetailAltitudeChartToggle");

            ShowDetailAltitudeChartToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.UpdateShowDetailAltitudeChart(isOn);
                }
            );

            showNearbyListLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsShowNearbyListLabel"));
            showNearbyListLabel.name = "showNearbyListLabel";
            showNearbyListLabel.Color = Colors.White;

            toggleHolder = UIRect.Create<UIRect>(routeSettings.transform);
            ShowNearbyListToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "ShowNearbyListToggle");

            ShowNearbyListToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.UpdateShowNearbyList(isOn);
                }
            );

            showSplitInfoLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsShowSplitInfoLabel"));
            showSplitInfoLabel.name = "showSplitInfoLabel";
            showSplitInfoLabel.Color = Colors.White;

            toggleHolder = UIRect.Create<UIRect>(routeSettings.transform);
            ShowSplitInfoToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "ShowSplitInfoToggle");

            ShowSplitInfoToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.UpdateShowSplitInfo(isOn);
                }
            );

            enableSoundsLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsEnableSoundsLabel"));
            enableSoundsLabel.name = "enableSoundsLabel";
            enableSoundsLabel.Color = Colors.White;

            toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "EnableSoundsToggleContainer");
            EnableSoundsToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "EnableSoundsToggle");

            // From here on several switches use method-group listeners, which forward the bool to
            // the controller unchanged, just like the lambda-based ones above.
            EnableSoundsToggle.OnValueChanged.AddListener(Controller.UpdateEnableSounds);

            allowPanoramaLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsAllowPanoramicViewLabel"));
            allowPanoramaLabel.name = "allowPanoramaLabel";
            allowPanoramaLabel.Color = Colors.White;

            toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "AllowPanoramaToggleContainer");
            AllowPanoramaToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "AllowPanoramaToggle");

            AllowPanoramaToggle.OnValueChanged.AddListener(Controller.UpdateAllowPanorama);

            enableLiveSegmentsLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsEnableLiveSegmentsLabel"));
            enableLiveSegmentsLabel.name = "enableLiveSegmentsLabel";
            enableLiveSegmentsLabel.Color = Colors.White;

            toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "EnableLiveSegmentsToggleContainer");
            EnableLiveSegmentsToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "EnableLiveSegmentsToggle");

            EnableLiveSegmentsToggle.OnValueChanged.AddListener(Controller.UpdateLiveSegmentsEnablement);

            enableAutoCameraModeSwitchLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("SettingsEnableAutoCameraSwitching"));
            enableAutoCameraModeSwitchLabel.name = "enableLiveSegmentsLabel";
            enableAutoCameraModeSwitchLabel.Color = Colors.White;

            toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "EnableAutoCameraModeSwitchToggleContainer");
            EnableAutoCameraModeSwitchToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "EnableAutoCameraModeSwitchToggle");

            EnableAutoCameraModeSwitchToggle.OnValueChanged.AddListener(Controller.UpdateAutoCameraModeSwitchEnablement);

            showWorkoutInstructionsLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Get("SettingsWorkoutInstructionsLabel"));
            showWorkoutInstructionsLabel.name = "showWorkoutInstructionsLabel";
            showWorkoutInstructionsLabel.Color = Colors.White;

            toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "ShowWorkoutInstructionsToggleContainer");
            ShowWorkoutInstructionsToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "ShowWorkoutInstructionsToggle");

            ShowWorkoutInstructionsToggle.OnValueChanged.AddListener(Controller.UpdateShowWorkoutInstructions);

            // Uses the I18n.General group, unlike the neighbouring rows.
            languageLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.General.Get("languageLabel"));
            languageLabel.name = "languageLabel";
            languageLabel.Color = Colors.White;

            LanguageDropdown = Factories.DropdownFactory.Create(routeSettings.transform, "LanguageDropdown", ButtonSize.Plain);
            LanguageDropdown.OnValueChanged.AddListener(
                (newIndex) =>
                {
                    // The confirmation dialog opens only while the dropdown holds a selection. A
                    // value change that leaves SelectedIndex at -1 (no selection) does not call
                    // the controller.
                    if (LanguageDropdown.SelectedIndex > -1)
                    {
                        // The language is not switched here; the controller shows a dialog with
                        // the new index, and the switch happens in that dialog's flow.
                        Controller.ShowUpdateLanguageDialog(newIndex);
                    }
                }
            );

            realityLevelLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsRealityLevelLabel"));
            realityLevelLabel.name = "realityLevelLabel";
            realityLevelLabel.Color = Colors.White;

            RealityLevelDropdown = Factories.DropdownFactory.Create(routeSettings.transform, "RealityLevelDropdown", ButtonSize.Plain);
            RealityLevelDropdown.OnValueChanged.AddListener(Controller.UpdateRealityLevel);

            // The bike switch is created without a listener; InitializeGlobalBikeToggle connects
            // it to Controller.SetUseGlobalBike once the initial value is known.
            if (Controller.CanChangeBikeSource)
            {
                useGlobalBikeLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsUseGlobalBikeLabel"));
                useGlobalBikeLabel.name = "useGlobalBikeLabel";
                useGlobalBikeLabel.Color = Colors.White;

                toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "UseGlobalBikeToggleContainer");
                UseGlobalBikeToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "UseGlobalBikeToggle");
            }

            ghostRiderCountLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsGhostRiderCountLabel"));
            ghostRiderCountLabel.name = "ghostRiderCountLabel";
            ghostRiderCountLabel.Color = Colors.White;

            GhostRiderCountDropdown = Factories.DropdownFactory.Create(routeSettings.transform, "GhostRiderCountDropdown", ButtonSize.Plain);
            GhostRiderCountDropdown.OnValueChanged.AddListener(Controller.UpdateGhostRiderCount);

            // All three simulator rows (enabled switch, power dropdown, constant-power switch)
            // exist only when CanUseSimulators is true. The simulator power setters further down
            // do not check for null, so they may be called only in that case.
            if (Controller.CanUseSimulators)
            {
                simulatorEnabledLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsUseSimulatorLabel"));
                simulatorEnabledLabel.name = "simulatorEnabledLabel";
                simulatorEnabledLabel.Color = Colors.White;

                toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "SimulatorEnabledToggleContainer");
                SimulatorEnabledToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "SimulatorEnabledToggle");

                simulatorPowerLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsSimulatorPowerLabel"));
                simulatorPowerLabel.name = "simulatorPowerLabel";
                simulatorPowerLabel.Color = Colors.White;

                // This is the only simulator control wired in Initialize; both simulator switches
                // are wired in InitializeSimulatorToggles.
                SimulatorPowerDropdown = Factories.DropdownFactory.Create(routeSettings.transform, "SimulatorPowerDropdown", ButtonSize.Plain);
                SimulatorPowerDropdown.OnValueChanged.AddListener(Controller.UpdateSimulatorPower);

                // Passed as literal text instead of a translation key like the other labels.
                simulatorConstantPowerLabel = Factories.LabelFactory.Create(routeSettings.transform, "Constant power");
                simulatorConstantPowerLabel.name = "simulatorConstantPowerLabel";
                simulatorConstantPowerLabel.Color = Colors.White;

                toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "SimulatorConstantPowerToggleContainer");
                SimulatorConstantPowerToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "SimulatorConstantPowerToggle");
            }

            // The debug-view and route-hash rows below follow the same pattern: created only when
            // the flag is true, and wired later by their Initialize* method, which returns early
            // when the switch is null.
            if (Controller.CanShowDebugViews)
            {
                showDebugViewsLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsShowDebugViews"));
                showDebugViewsLabel.name = "showDebugViewsLabel";
                showDebugViewsLabel.Color = Colors.White;

                toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "ShowDebugViewsToggleContainer");
                ShowDebugViewsToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "ShowDebugViewsToggle");
            }

            if (Controller.CanShowRouteHash)
            {
                showRouteHashLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsShowArHashLabel"));
                showRouteHashLabel.name = "showRouteHashLabel";
                showRouteHashLabel.Color = Colors.White;

                toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "ShowRouteHashToggleContainer");
                ShowRouteHashToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "ShowRouteHashToggle");
            }

            // Created unconditionally but, like the kudos row, wired only by its Initialize*
            // method.
            enableRideNextLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Settings.Get("settingsEnableRideNextLabel"));
            enableRideNextLabel.name = "enableRideNextLabel";
            enableRideNextLabel.Color = Colors.White;

            toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "EnableRideNextToggleContainer");
            EnableRideNextToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "EnableRideNextToggle");

            // When this flag is false, EnableAutomaticSnapshotsToggle stays null and
            // InitializeAutomaticSnapshotToggle returns without doing anything.
            if (Controller.CanShowAutomaticSnapshotSettings)
            {
                enableAutomaticSnapshotsLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Get("SettingsEnableAutoSnapshots"));
                enableAutomaticSnapshotsLabel.name = "enableAutomaticSnapshotsLabel";
                enableAutomaticSnapshotsLabel.Color = Colors.White;

                toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "EnableAutomaticSnapshotsToggleContainer");
                EnableAutomaticSnapshotsToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "EnableAutomaticSnapshotsToggle");
            }

            // Last row created, so it sits at the bottom of the grid unless earlier rows are
            // removed.
            enableKudosLabel = Factories.LabelFactory.Create(routeSettings.transform, I18n.Get("SettingsEnableKudos"));
            enableKudosLabel.name = "enableKudosLabel";
            enableKudosLabel.Color = Colors.White;

            toggleHolder = UIRect.Create<UIRect>(routeSettings.transform, "EnableKudosToggleContainer");
            EnableKudosToggle = Factories.ToggleFactory.CreateSwitch(toggleHolder.transform, "EnableKudosToggle");
        }

        /// <summary>
        /// Turns the panel into its workout variant: the heading text changes, and a set of rows
        /// (power unit, drafting, UI scale, several display switches, sounds, warm-up saving, live
        /// segments, ride-next, hide-net-rides, workout instructions and the global bike row) is
        /// removed. Each label is destroyed together with its control, keeping the two-column grid
        /// in label/control pairs. Rows that are not listed, such as panorama and rider labels,
        /// stay. GameObject.Destroy completes at the end of the current frame.
        /// </summary>
        public void SetWorkoutSpecificSettings()
        {
            // Only the heading text changes; the heading label itself stays.
            routeSettingsLabel.Text = I18n.Settings.Get("workoutSettings");

            if (powerUnitLabel != null)
            {
                // Labels and dropdowns are direct grid cells, so their own GameObject is
                // destroyed.
                GameObject.Destroy(powerUnitLabel.gameObject);
            }

            if (PowerUnitDropdown != null)
            {
                GameObject.Destroy(PowerUnitDropdown.gameObject);
            }

            if (draftingLabel != null)
            {
                GameObject.Destroy(draftingLabel.gameObject);
            }

            if (DraftingDropdown != null)
            {
                GameObject.Destroy(DraftingDropdown.gameObject);
            }

            if (showDetailAltitudeChartLabel != null)
            {
                GameObject.Destroy(showDetailAltitudeChartLabel.gameObject);
            }

            if (ShowDetailAltitudeChartToggle != null)
            {
                // For switches, the parent holder is destroyed, which removes the grid cell
                // together with the switch inside it. Destroying only the switch would leave an
                // empty cell and move every later label into the right column.
                GameObject.Destroy(ShowDetailAltitudeChartToggle.transform.parent.gameObject);
            }

            if (showNearbyListLabel != null)
            {
                GameObject.Destroy(showNearbyListLabel.gameObject);
            }

            if (ShowNearbyListToggle != null)
            {
                GameObject.Destroy(ShowNearbyListToggle.transform.parent.gameObject);
            }

            if (showSplitInfoLabel != null)
            {
                GameObject.Destroy(showSplitInfoLabel.gameObject);
            }

            if (ShowSplitInfoToggle != null)
            {
                GameObject.Destroy(ShowSplitInfoToggle.transform.parent.gameObject);
            }

            if (useGlobalBikeLabel != null)
            {
                GameObject.Destroy(useGlobalBikeLabel.gameObject);
            }

            if (UseGlobalBikeToggle != null)
            {
                // The null checks matter for rows created only behind a Controller flag, such as
                // the global bike row, which may never have existed.
                GameObject.Destroy(UseGlobalBikeToggle.transform.parent.gameObject);
            }

            if (uiScaleLabel != null)
            {
                GameObject.Destroy(uiScaleLabel.gameObject);
            }

            if (UIScaleDropdown != null)
            {
                GameObject.Destroy(UIScaleDropdown.gameObject);
            }

            if (enableAutoCameraModeSwitchLabel != null)
            {
                GameObject.Destroy(enableAutoCameraModeSwitchLabel.gameObject);
            }

            if (EnableAutoCameraModeSwitchToggle != null)
            {
                GameObject.Destroy(EnableAutoCameraModeSwitchToggle.transform.parent.gameObject);
            }

            if (enableSoundsLabel != null)
            {
                GameObject.Destroy(enableSoundsLabel.gameObject);
            }

            if (EnableSoundsToggle != null)
            {
                GameObject.Destroy(EnableSoundsToggle.transform.parent.gameObject);
            }

            if (saveWarmupCooldownLabel != null)
            {
                GameObject.Destroy(saveWarmupCooldownLabel.gameObject);
            }

            if (SaveWarmupCooldownToggle != null)
            {
                GameObject.Destroy(SaveWarmupCooldownToggle.transform.parent.gameObject);
            }

            if (enableLiveSegmentsLabel != null)
            {
                GameObject.Destroy(enableLiveSegmentsLabel.gameObject);
            }

            if (EnableLiveSegmentsToggle != null)
            {
                GameObject.Destroy(EnableLiveSegmentsToggle.transform.parent.gameObject);
            }

            if (enableRideNextLabel != null)
            {
                GameObject.Destroy(enableRideNextLabel.gameObject);
            }

            if (EnableRideNextToggle != null)
            {
                GameObject.Destroy(EnableRideNextToggle.transform.parent.gameObject);
            }

            if (hideNetRidesLabel != null)
            {
                GameObject.Destroy(hideNetRidesLabel.gameObject);
            }

            if (HideNetRidesToggle != null)
            {
                GameObject.Destroy(HideNetRidesToggle.transform.parent.gameObject);
            }

            if (showWorkoutInstructionsLabel != null)
            {
                GameObject.Destroy(showWorkoutInstructionsLabel.gameObject);
            }

            if (ShowWorkoutInstructionsToggle != null)
            {
                GameObject.Destroy(ShowWorkoutInstructionsToggle.transform.parent.gameObject);
            }
        }

        /// <summary>
        /// Removes the reality-level row. The dropdown field is set to null so that
        /// SetRealityLevelItems and SetRealityLevelSelectedItem return early afterwards instead of
        /// touching the destroyed object.
        /// </summary>
        public void HideRealityLevelSettings()
        {
            if (realityLevelLabel != null)
            {
                GameObject.Destroy(realityLevelLabel.gameObject);
            }

            if (RealityLevelDropdown != null)
            {
                GameObject.Destroy(RealityLevelDropdown.gameObject);
                // The label field is not cleared because nothing else in this class reads it after
                // removal; the dropdown field is read by the guarded setters.
                RealityLevelDropdown = null;
            }
        }

        /// <summary>
        /// Same pattern for the ghost rider row: both cells are removed, and the dropdown is nulled
        /// so the two ghost-rider setters turn into no-ops.
        /// </summary>
        public void HideGhostRidersSettings()
        {
            if (ghostRiderCountLabel != null)
            {
                GameObject.Destroy(ghostRiderCountLabel.gameObject);
            }

            if (GhostRiderCountDropdown != null)
            {
                GameObject.Destroy(GhostRiderCountDropdown.gameObject);
                GhostRiderCountDropdown = null;
            }
        }

        /// <summary>
        /// Removes the language row. The cleared LanguageDropdown makes SetLanguageItems and
        /// SetLanguageSelectedItem return early. The listener added in Initialize is destroyed
        /// together with the dropdown.
        /// </summary>
        public void HideLanguage()
        {
            if (languageLabel != null)
            {
                GameObject.Destroy(languageLabel.gameObject);
            }

            if (LanguageDropdown != null)
            {
                GameObject.Destroy(LanguageDropdown.gameObject);
                LanguageDropdown = null;
            }
        }

        /// <summary>
        /// Hides the menu scale row; the dropdown stays, so its setters still work.
        /// </summary>
        public void HideMenuScaleSettings()
        {
            // Deactivating instead of destroying keeps both objects. GridLayoutGroup ignores
            // inactive children, so the two cells leave the grid together and the later rows stay
            // aligned.
            menuScaleLabel.Active = false;
            MenuScaleDropdown.Active = false;
        }

        /// <summary>
        /// Removes the auto-pause row. The switch's holder cell is destroyed and the field is
        /// nulled, so SetRouteAutopause and the LayoutChildren check skip it from then on.
        /// </summary>
        public void HideAutoPauseSettings()
        {
            if (routeAutoPauseLabel != null)
            {
                GameObject.Destroy(routeAutoPauseLabel.gameObject);
            }

            if (AutoPauseToggle != null)
            {
                GameObject.Destroy(AutoPauseToggle.transform.parent.gameObject);
                AutoPauseToggle = null;
            }
        }

        /// <summary>
        /// Same removal as the workout branch of SetWorkoutSpecificSettings, but the field is also
        /// nulled, so SetShowWorkoutInstructions becomes a no-op afterwards.
        /// </summary>
        public void HideWorkoutInstructionsSettings()
        {
            if (showWorkoutInstructionsLabel != null)
            {
                GameObject.Destroy(showWorkoutInstructionsLabel.gameObject);
            }

            if (ShowWorkoutInstructionsToggle != null)
            {
                GameObject.Destroy(ShowWorkoutInstructionsToggle.transform.parent.gameObject);
                ShowWorkoutInstructionsToggle = null;
            }
        }

        /// <summary>
        /// Applies sizes and spacing on every layout pass. Every switch that still has a reference
        /// gets the same Layout arguments inside its holder cell. Switches that were never created
        /// or were nulled by a Hide* method are skipped.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Vertical gap of 40 between the heading and the grid, plus 20 above and below the
            // stack. With ContentSizeFitter on preferred size, these add 80 to the view's height
            // on top of the children's heights.
            layout.spacing = 40;
            layout.padding.top = 20;
            layout.padding.bottom = 20;

            // Reconfigures the grid on each pass, so a subclass's GetGridCellSize is read again
            // every time rather than once.
            SetGridLayoutParameters(routeSettingsLayout);

            if (AutoPauseToggle != null)
            {
                // The holders have no layout group of their own, so this call is what positions
                // each switch inside its grid cell.
                AutoPauseToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (VideoHWAccelerationToggle != null)
            {
                VideoHWAccelerationToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (SaveWarmupCooldownToggle != null)
            {
                SaveWarmupCooldownToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (ShowRiderLabelsToggle != null)
            {
                ShowRiderLabelsToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (ShowDetailAltitudeChartToggle != null)
            {
                ShowDetailAltitudeChartToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (ShowNearbyListToggle != null)
            {
                ShowNearbyListToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (ShowSplitInfoToggle != null)
            {
                ShowSplitInfoToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (EnableSoundsToggle != null)
            {
                EnableSoundsToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (AllowPanoramaToggle != null)
            {
                AllowPanoramaToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (EnableLiveSegmentsToggle != null)
            {
                EnableLiveSegmentsToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (EnableAutoCameraModeSwitchToggle != null)
            {
                EnableAutoCameraModeSwitchToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (UseGlobalBikeToggle != null)
            {
                UseGlobalBikeToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (SimulatorEnabledToggle != null)
            {
                SimulatorEnabledToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (SimulatorConstantPowerToggle != null)
            {
                SimulatorConstantPowerToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (ShowDebugViewsToggle != null)
            {
                ShowDebugViewsToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (ShowRouteHashToggle != null)
            {
                ShowRouteHashToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (EnableRideNextToggle != null)
            {
                EnableRideNextToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (EnableAutomaticSnapshotsToggle != null)
            {
                EnableAutomaticSnapshotsToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (EnableKudosToggle != null)
            {
                EnableKudosToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if (HideNetRidesToggle != null)
            {
                HideNetRidesToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }

            if(ShowWorkoutInstructionsToggle != null)
            {
                ShowWorkoutInstructionsToggle.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Size of every grid cell, labels and controls alike. With two columns and 5 of horizontal
        /// spacing, the grid's width is 2 * width + 5. For example, cells of 300 give 605.
        /// </summary>
        protected abstract Vector2 GetGridCellSize();

        /// <summary>
        /// With a fixed two-column constraint, n remaining rows take n * cellHeight + (n - 1) * 20
        /// vertically. For example, 10 rows of height 50 give 500 + 180 = 680.
        /// </summary>
        private void SetGridLayoutParameters(GridLayoutGroup layout)
        {
            layout.cellSize = GetGridCellSize();
            // x is the 5-unit gap between the label column and the control column; y is the
            // 20-unit gap between rows.
            layout.spacing = new Vector2(5, 20);
            layout.childAlignment = TextAnchor.UpperCenter;
            // The fixed column count of 2 is what pairs each label with the control created right
            // after it.
            layout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            layout.constraintCount = 2;
        }

        /// <summary>
        /// No null check: the power unit dropdown is always created in Initialize, but
        /// SetWorkoutSpecificSettings destroys it, so call this only for the route layout.
        /// </summary>
        public void SetPowerUnitItems(string[] items)
        {
            PowerUnitDropdown.SetItems(items);
        }

        /// <summary>
        /// Guarded because HideAutoPauseSettings can set AutoPauseToggle to null.
        /// </summary>
        public void SetRouteAutopause(bool pause)
        {
            if (AutoPauseToggle != null)
            {
                AutoPauseToggle.IsOn = pause;
            }
        }

        /// <summary>
        /// Unguarded; the switch is always created in Initialize.
        /// </summary>
        public void SetSaveWarmupCooldown(bool save)
        {
            SaveWarmupCooldownToggle.IsOn = save;
        }
        /// <summary>
        /// The selected index is read as a PowerUnit value by the listener set up in Initialize, so
        /// it must follow the same enum order as the items.
        /// </summary>
        public void SetPowerUnitSelectedItem(int index)
        {
            PowerUnitDropdown.SelectedIndex = index;
        }

        public void SetRiderCameraDistanceItems(string[] items)
        {
            RiderCameraDistanceDropdown.SetItems(items);
        }

        public void SetRiderCameraDistanceSelectedItem(int index)
        {
            RiderCameraDistanceDropdown.SelectedIndex = index;
        }

        public void SetGraphicsQualityItems(string[] items)
        {
            GraphicsQualityDropdown.SetItems(items);
        }

        public void SetGraphicsQualitySelectedItem(int index)
        {
            GraphicsQualityDropdown.SelectedIndex = index;
        }

        public void SetVideoQualityItems(string[] items)
        {
            VideoQualityDropdown.SetItems(items);
        }

        /// <summary>
        /// Keeps working after HideMenuScaleSettings, because that method only deactivates the
        /// dropdown.
        /// </summary>
        public void SetMenuScaleItems(string[] items)
        {
            MenuScaleDropdown.SetItems(items);
        }

        /// <summary>
        /// Returns early after HideLanguage, which clears LanguageDropdown.
        /// </summary>
        public void SetLanguageItems(string[] items)
        {
            if (LanguageDropdown == null)
            {
                return;
            }

            LanguageDropdown.SetItems(items);
        }

        public void SetDraftingItems(string[] items)
        {
            DraftingDropdown.SetItems(items);
        }

        public void SetVideoQualitySelectedItem(int index)
        {
            VideoQualityDropdown.SelectedIndex = index;
        }

        public void SetVideoHWAcceleration(bool value)
        {
            if (VideoHWAccelerationToggle != null)
            {
                VideoHWAccelerationToggle.IsOn = value;
            }
        }

        /// <summary>
        /// Works while the menu scale row is hidden; the selection is stored in the inactive
        /// dropdown.
        /// </summary>
        public void SetMenuScaleSelectedItem(int index)
        {
            MenuScaleDropdown.SelectedIndex = index;
        }

        public void SetLanguageSelectedItem(int index)
        {
            if (LanguageDropdown == null)
            {
                return;
            }

            LanguageDropdown.SelectedIndex = index;
        }

        /// <summary>
        /// The index must be a valid position in UserSettingsDataLocal.DraftingDisplayUnitsVales if
        /// a value change passes it to the listener.
        /// </summary>
        public void SetDraftingSelectedItem(int index)
        {
            DraftingDropdown.SelectedIndex = index;
        }

        public void SetRiderLabelsShown(bool show)
        {
            if (ShowRiderLabelsToggle != null)
            {
                ShowRiderLabelsToggle.IsOn = show;
            }
        }

        /// <summary>
        /// Guarded because HideRealityLevelSettings sets RealityLevelDropdown to null; calls made
        /// after the row is removed return quietly.
        /// </summary>
        public void SetRealityLevelItems(string[] items)
        {
            if (RealityLevelDropdown == null)
            {
                return;
            }

            RealityLevelDropdown.SetItems(items);
        }

        public void SetRealityLevelSelectedItem(int index)
        {
            if (RealityLevelDropdown == null)
            {
                return;
            }

            RealityLevelDropdown.SelectedIndex = index;
        }

        /// <summary>
        /// This setter and the next three are unguarded; each switch is always created in
        /// Initialize.
        /// </summary>
        public void SetEnableDetailAltitudeChart(bool enable)
        {
            ShowDetailAltitudeChartToggle.IsOn = enable;
        }

        public void SetEnableNearbyList(bool enable)
        {
            ShowNearbyListToggle.IsOn = enable;
        }

        public void SetShowSplitInfo(bool enable)
        {
            ShowSplitInfoToggle.IsOn = enable;
        }

        public void SetEnableSounds(bool enable)
        {
            EnableSoundsToggle.IsOn = enable;
        }

        /// <summary>
        /// Guarded because HideWorkoutInstructionsSettings sets the switch to null.
        /// </summary>
        public void SetShowWorkoutInstructions(bool enable)
        {
            if (ShowWorkoutInstructionsToggle != null)
            {
                ShowWorkoutInstructionsToggle.IsOn = enable;
            }
        }

        public void SetAllowPanorama(bool enable)
        {
            AllowPanoramaToggle.IsOn = enable;
        }

        /// <summary>
        /// Guarded even though the switch is created unconditionally in Initialize.
        /// </summary>
        public void SetEnableLiveSegments(bool liveSegmentsEnabled)
        {
            if (EnableLiveSegmentsToggle != null)
            {
                EnableLiveSegmentsToggle.IsOn = liveSegmentsEnabled;
            }
        }

        public void SetEnableAutoCameraModeSwitch(bool autoCameraModeSwitchEnabled)
        {
            if (EnableAutoCameraModeSwitchToggle != null)
            {
                EnableAutoCameraModeSwitchToggle.IsOn = autoCameraModeSwitchEnabled;
            }
        }

        /// <summary>
        /// Sets the starting value and then attaches the controller listener. Because the value is
        /// assigned first, any change event it raises reaches no controller callback added here.
        /// Each call adds another listener, so call it once per view, or every later change will
        /// call UpdateRideNextEnable more than once.
        /// </summary>
        public void InitializeRideNextEnableToggle(bool enable)
        {
            if (EnableRideNextToggle == null)
            {
                return;
            }

            EnableRideNextToggle.IsOn = enable;
            EnableRideNextToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.UpdateRideNextEnable(isOn);
                }
            );
        }

        /// <summary>
        /// Does nothing when CanShowAutomaticSnapshotSettings was false, because the switch was
        /// never created. Otherwise it follows the ride-next pattern: value first, then a single
        /// listener that calls UpdateAutomaticSnapshotsEnable.
        /// </summary>
        public void InitializeAutomaticSnapshotToggle(bool enable)
        {
            if (EnableAutomaticSnapshotsToggle == null)
            {
                return;
            }

            EnableAutomaticSnapshotsToggle.IsOn = enable;
            EnableAutomaticSnapshotsToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.UpdateAutomaticSnapshotsEnable(isOn);
                }
            );
        }

        /// <summary>
        /// Kudos switch: the initial value is applied before the listener exists, and the method is
        /// meant to be called once for the same reason as the ride-next initializer.
        /// </summary>
        public void InitializeKudosToggle(bool enable)
        {
            if (EnableKudosToggle == null)
            {
                return;
            }

            EnableKudosToggle.IsOn = enable;
            EnableKudosToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.UpdateKudosEnable(isOn);
                }
            );
        }

        /// <summary>
        /// Completes the hide-net-rides row, which Initialize creates without a listener. Changes
        /// made by the user after this call go to UpdateHideNetRides.
        /// </summary>
        public void InitializeHideNetRidesToggle(bool enable)
        {
            if (HideNetRidesToggle == null)
            {
                return;
            }

            HideNetRidesToggle.IsOn = enable;
            HideNetRidesToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.UpdateHideNetRides(isOn);
                }
            );
        }

        /// <summary>
        /// Returns early when CanChangeBikeSource was false. Otherwise it sets the starting state
        /// through ToggleComponent.isOn before adding the listener that calls SetUseGlobalBike.
        /// </summary>
        public void InitializeGlobalBikeToggle(bool enable)
        {
            if (UseGlobalBikeToggle == null)
            {
                return;
            }

            UseGlobalBikeToggle.ToggleComponent.isOn = enable;
            UseGlobalBikeToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.SetUseGlobalBike(isOn);
                }
            );
        }

        /// <summary>
        /// Both switches are created together when CanUseSimulators is true, so checking either for
        /// null covers the whole group. Initial values are assigned before each listener is
        /// attached, and repeated calls would add duplicate listeners.
        /// </summary>
        public void InitializeSimulatorToggles(bool enable, bool constantPower)
        {
            if (SimulatorEnabledToggle == null || SimulatorConstantPowerToggle == null)
            {
                return;
            }

            // The enabled state is set before its listener exists, so this assignment does not
            // call SetSimulatorEnabled.
            SimulatorEnabledToggle.ToggleComponent.isOn = enable;
            SimulatorEnabledToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.SetSimulatorEnabled(isOn);
                }
            );

            // Same order for constant power: the value is assigned before the
            // SetSimulatorConstantPower listener is added.
            SimulatorConstantPowerToggle.ToggleComponent.isOn = constantPower;

            SimulatorConstantPowerToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.SetSimulatorConstantPower(isOn);
                }
            );
        }

        /// <summary>
        /// Unguarded, while SimulatorPowerDropdown exists only when CanUseSimulators was true
        /// during Initialize; call this and the next setter only in that case.
        /// </summary>
        public void SetSimulatorPowerItems(string[] items)
        {
            SimulatorPowerDropdown.SetItems(items);
        }

        public void SetSimulatorPowerSelectedItem(int index)
        {
            SimulatorPowerDropdown.SelectedIndex = index;
        }

        /// <summary>
        /// Debug-view switch: present only when CanShowDebugViews was true. The initial state is
        /// applied directly before SetShowDebugViews is hooked up.
        /// </summary>
        public void InitializeShowDebugViewsToggle(bool enable)
        {
            if (ShowDebugViewsToggle == null)
            {
                return;
            }

            ShowDebugViewsToggle.ToggleComponent.isOn = enable;
            ShowDebugViewsToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.SetShowDebugViews(isOn);
                }
            );
        }

        /// <summary>
        /// Route-hash switch: present only when CanShowRouteHash was true, and initialized in the
        /// same order as the other late-wired switches.
        /// </summary>
        public void InitializeShowRouteHashToggle(bool enable)
        {
            if (ShowRouteHashToggle == null)
            {
                return;
            }

            ShowRouteHashToggle.ToggleComponent.isOn = enable;
            ShowRouteHashToggle.OnValueChanged.AddListener(
                (isOn) =>
                {
                    Controller.SetShowRouteHash(isOn);
                }
            );
        }

        /// <summary>
        /// Guarded because HideGhostRidersSettings sets GhostRiderCountDropdown to null.
        /// </summary>
        public void SetGhostRiderCountItems(string[] items)
        {
            if (GhostRiderCountDropdown == null)
            {
                return;
            }

            GhostRiderCountDropdown.SetItems(items);
        }

        /// <summary>
        /// After the row is hidden this returns quietly. Otherwise the index is passed on as-is,
        /// and the controller interprets it through UpdateGhostRiderCount when the user changes it.
        /// </summary>
        public void SetGhostRiderCountSelectedItem(int index)
        {
            if (GhostRiderCountDropdown == null)
            {
                return;
            }

            GhostRiderCountDropdown.SelectedIndex = index;
        }
    }
}
