/*
 * Drives the in-training overlay menu. LoadViews binds buttons from the UXML tree, and Init wires
 * their clicks and labels from a TrainingMenuScreenContext. The screen then switches between the
 * running layout (Pause button and close overlay) and the paused layout (Resume, End and a stats
 * panel). The paused flag set by SetPaused is read by UpdateDisplay, OnEscape and
 * CloseIfNotPaused. The stats panel is chosen from the model given to SetPauseData, so that call
 * must come before SetPaused(true).
 */
using System;
using System.Linq;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Clocks;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Menu {
    public class TrainingMenuScreen : UitkScreen,
        IScaling<DashboardScaling> {

        /// <summary>
        /// Starts as an empty context so the UpdateDisplay call in LoadViews has something to read
        /// before Init replaces it.
        /// </summary>
        private TrainingMenuScreenContext context = new();

        [SerializeField] private VisualTreeAsset zoneColumnTemplate;

        private VisualElement closeOverlay;

        private Pause.RoutePausedInfo routePausedInfo;
        private Pause.WorkoutPausedInfo workoutPausedInfo;
        private Pause.PowerControlWorkoutPausedInfo powerControlWorkoutPausedInfo;
        private Pause.SlopeControlWorkoutPausedInfo slopeControlWorkoutPausedInfo;

        private Button closeButton;

        private Button pauseButton;
        private Button resumeButton;
        private Button endButton;

        private Button sensorsButton;
        private Button settingsButton;
        private Button customizeButton;
        private Button editPacePartnersButton;
        
        private Button hideInterfaceButton;
        private Button findRiderButton;
        private Button followFirstRiderButton;
        private Button detailedStatsButton;
        private Button focusModeButton;
        private Button mapViewKeepNorthUpButton;
        
        private Backend.Training.Menu.Model.TrainingPausedStatsViewModel viewModel;

        /// <summary>
        /// Set only by SetPaused; while true, the close overlay and escape do not close the screen,
        /// and the close button is hidden.
        /// </summary>
        private bool paused = false;
        /// <summary>
        /// Time of the last refresh driven by Update, used to throttle refreshes to roughly one per
        /// second.
        /// </summary>
        private TimeSpan lastUpdate = TimeSpan.Zero;

        public override string AnalyticName { get; } = "training-menu";

        protected override bool ApplySafeLeftOffset => true;
        protected override bool ApplySafeRightOffset => true;

        protected override void Awake() {
            base.Awake();
            IsOverlayScreen = true;
        }

        protected override void LoadViews() {
            base.LoadViews();

            VisualElement leftPanel = root.AssertQ("LeftPanel");
            closeOverlay = leftPanel.AssertQ("CloseOverlay");

            routePausedInfo = new Pause.RoutePausedInfo(root.AssertQ("RoutePausedInfo"));
            workoutPausedInfo = new Pause.WorkoutPausedInfo(root.AssertQ("WorkoutPausedInfo"));
            powerControlWorkoutPausedInfo = new Pause.PowerControlWorkoutPausedInfo(root.AssertQ("PowerControlWorkoutPausedInfo"));
            slopeControlWorkoutPausedInfo = new Pause.SlopeControlWorkoutPausedInfo(root.AssertQ("SlopeControlWorkoutPausedInfo"));

            closeButton = root.AssertQ<Button>("CloseButton");

            pauseButton = root.AssertQ<Button>("PauseButton");
            resumeButton = root.AssertQ<Button>("ResumeButton");
            endButton = root.AssertQ<Button>("EndButton");
            
            closeButton.Clicked(Close);


            VisualElement menu = root.AssertQ("MenuPanel").AssertQ("Items");
            
            customizeButton = menu.AssertQ<Button>("Customize");
            editPacePartnersButton = menu.AssertQ<Button>("EditPacePartners");
            sensorsButton = menu.AssertQ<Button>("Sensors");
            settingsButton = menu.AssertQ<Button>("Settings");
            findRiderButton = menu.AssertQ<Button>("Riders");
            hideInterfaceButton = menu.AssertQ<Button>("HideInterface");
            followFirstRiderButton = menu.AssertQ<Button>("FollowFirstRider");
            detailedStatsButton = menu.AssertQ<Button>("DetailedStats");
            focusModeButton = menu.AssertQ<Button>("FocusMode");
            mapViewKeepNorthUpButton = menu.AssertQ<Button>("KeepNorth");

            // Clicks on the close overlay go through CloseIfNotPaused, so they are ignored while
            // paused.
            closeOverlay.AddManipulator(new Clickable(CloseIfNotPaused));

            // All stats panels start hidden and the overlay shown, matching the unpaused state
            // before SetPaused is ever called.
            routePausedInfo.SetDisplay(false);
            workoutPausedInfo.SetDisplay(false);
            powerControlWorkoutPausedInfo.SetDisplay(false);
            slopeControlWorkoutPausedInfo.SetDisplay(false);
            closeOverlay.SetDisplay(true);

            // Runs with the placeholder context, since Init has not supplied the real one yet.
            UpdateDisplay();
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet) {
            // Default focus is given as a choice among the pause, resume, end and close buttons,
            // since which of them are displayed depends on the pause state.
            navigationToSet.Default = new VisualElement[] { pauseButton, resumeButton, endButton, closeButton }.OneOf();

            // Every Button under MenuPanel, including ones the context hides, takes part in
            // up/down navigation.
            var menuButtons = root.AssertQ("MenuPanel").Query<Button>().ToList();
            var menuButtonsVE = menuButtons.Cast<VisualElement>().ToArray();

            menuButtons.ForEach(x => {
                x.Navigation(navigationToSet)
                    .Up(menuButtonsVE.OneOf())
                    .Down(menuButtonsVE.OneOf());
            });

            // Left, right and up from the close button point back at itself, so focus leaves it
            // only downward into the menu buttons.
            closeButton.Navigation(navigationToSet)
                .Left(closeButton)
                .Right(closeButton)
                .Up(closeButton)
                .Down(menuButtonsVE.OneOf());
        }

        /// <summary>
        /// Must follow LoadViews, because it wires handlers onto the button fields found there.
        /// </summary>
        public void Init(TrainingMenuScreenContext contextsToSet) {
            context = contextsToSet;

            pauseButton.Clicked(Pause);
            resumeButton.Clicked(Resume);
            endButton.Clicked(End);

            // A null OverrideText keeps the UXML label; either way the text is uppercased, e.g. an
            // override of "Stop" shows "STOP".
            pauseButton.text = (context.PauseButton.OverrideText ?? pauseButton.text).ToUpper();
            resumeButton.text = (context.ResumeButton.OverrideText ?? resumeButton.text).ToUpper();
            endButton.text = (context.EndButton.OverrideText ?? endButton.text).ToUpper();

            customizeButton.Clicked(context.CustomizeButton.OnClick, "customize");
            editPacePartnersButton.Clicked(context.EditPacePartners.OnClick, "edit-pace-partners");
            sensorsButton.Clicked(context.SensorsButton.OnClick, "sensors");
            settingsButton.Clicked(context.SettingsButton.OnClick, "settings");
            findRiderButton.Clicked(context.FindRiderButton.OnClick, "find-rider");
            // Toggles are wired only when their context entry has Display set; see
            // SetToggleButtonHandling.
            SetToggleButtonHandling(hideInterfaceButton, context.HideInterfaceToggle, "hide-interface");
            SetToggleButtonHandling(detailedStatsButton, context.DetailedStatsToggle, "detail-stats");
            SetToggleButtonHandling(followFirstRiderButton, context.FollowFirstRiderToggle, "follow-first-rider");
            SetToggleButtonHandling(focusModeButton, context.FocusModeToggle, "focus-mode");
            SetToggleButtonHandling(mapViewKeepNorthUpButton, context.MapViewKeepNorthUpToggle, "map-keep-north-up");

            UpdateDisplay();
        }

        protected override void Update() {
            // Called per frame, but if the last refresh was 0.4 s ago this returns early;
            // lastUpdate is stamped only after a refresh, so refreshes come about once per second.
            if (Clock.SecondsSince(lastUpdate) < 1d)
                return;

            UpdateDisplay();

            lastUpdate = Clock.Now;
        }

        /// <summary>
        /// Only stores the model; it takes effect on the next SetPaused(true), which picks the
        /// stats panel by its runtime type.
        /// </summary>
        public void SetPauseData(Backend.Training.Menu.Model.TrainingPausedStatsViewModel viewModelToSet) {
            viewModel = viewModelToSet;
        }

        public override void OnEscape() {
            // Ignored while paused, so the paused menu is left only through Resume or End.
            if (!paused)
                Close();
        }

        /// <summary>
        /// Sets the toggle's shown value without a change event and without calling the context's
        /// SetValue, for syncing state changed elsewhere.
        /// </summary>
        public void SetHideInterfaceToggle(bool val) {
            hideInterfaceButton.AssertQ<Toggle>()
                .SetValueWithoutNotify(val);
        }

        public void SetPaused(bool isPaused) {
            paused = isPaused;
            // The overlay is also set inside UpdateDisplay below from the same flag.
            closeOverlay.SetDisplay(!isPaused);
            if (paused) {
                // A null or unmatched viewModel matches no case and leaves every stats panel
                // hidden; only the first matching case runs.
                switch (viewModel) {
                    case Backend.Training.Menu.Model.RouteTrainingPausedStatsViewModel x:
                        routePausedInfo.SetData(x);
                        routePausedInfo.SetDisplay(true);
                        break;

                    case Backend.Training.Menu.Model.WorkoutTrainingPausedStatsViewModel x:
                        workoutPausedInfo.SetData(x);
                        workoutPausedInfo.SetDisplay(true);
                        break;

                    case Backend.Training.Menu.Model.PowerControlWorkoutTrainingPausedStatsViewModel x:
                        powerControlWorkoutPausedInfo.SetData(x);
                        powerControlWorkoutPausedInfo.SetDisplay(true);
                        break;

                    case Backend.Training.Menu.Model.SlopeControlWorkoutTrainingPausedStatsViewModel x:
                        slopeControlWorkoutPausedInfo.SetData(x);
                        slopeControlWorkoutPausedInfo.SetDisplay(true);
                        break;
                }
            }
            // Swaps the pause and resume/end buttons and, when unpaused, hides the stats panels
            // shown above.
            UpdateDisplay();
        }

        public void CloseIfNotPaused() {
            if (!paused)
                Close();
        }

        private void Pause() {
            context.PauseButton.OnClick?.Invoke();
        }

        private void Resume() {
            context.ResumeButton.OnClick?.Invoke();
        }

        private void End() {
            // Closes the menu before running the end action.
            Close();
            context.EndButton.OnClick?.Invoke();
        }

        /// <summary>
        /// Makes a button containing a Toggle act as a toggle, with the button owning the click.
        /// Nothing is wired when Display is false, and UpdateDisplay also hides that button.
        /// </summary>
        private void SetToggleButtonHandling(Button button, TrainingMenuScreenContextToggleButton newContext, string analyticsName = null) {
            if (!newContext.Display)
                return;

            button.DeactivateChildrenPicking(false);
            // The Toggle's input is made unfocusable so keyboard or gamepad focus stays on the
            // button.
            button.Q(null, Toggle.inputUssClassName).focusable = false;
            Toggle toggle = button.AssertQ<Toggle>();
            // If GetValue is null, the Toggle keeps its current value.
            toggle.SetValueWithoutNotify(newContext.GetValue?.Invoke() ?? toggle.value);
            button.Clicked(() => {
                // Flipped by hand and set without notify, so no change event fires; the context
                // learns the value only through SetValue.
                var newToggleValue = !toggle.value;
                toggle.SetValueWithoutNotify(newToggleValue);
                newContext.SetValue?.Invoke(newToggleValue);
                // With a null name no event is built; otherwise turning focus mode on builds
                // "training-menu/focus-mode" with "toggle/True", since a C# bool formats as True
                // or False.
                if (analyticsName != null)
                    (AnalyticName + "/" + analyticsName).Fire($"toggle/{newToggleValue}");
            });
        }

        /// <summary>
        /// Reapplies the whole layout from paused and context, so repeated calls are harmless;
        /// later steps override earlier ones.
        /// </summary>
        private void UpdateDisplay() {
            // Setting visible hides the close button but, unlike SetDisplay, keeps its layout
            // space.
            closeButton.visible = !paused;
            closeOverlay.SetDisplay(!paused);

            if (paused) {
                pauseButton.SetDisplay(false);
                resumeButton.SetDisplay(true);
                endButton.SetDisplay(true);

                root.AddToClassList("background-overlay-dialog");
            } else {
                root.RemoveFromClassList("background-overlay-dialog");

                routePausedInfo.SetDisplay(false);
                workoutPausedInfo.SetDisplay(false);
                powerControlWorkoutPausedInfo.SetDisplay(false);
                slopeControlWorkoutPausedInfo.SetDisplay(false);

                pauseButton.SetDisplay(true);
                resumeButton.SetDisplay(false);
                endButton.SetDisplay(false);
            }

            // update training features display
            settingsButton.SetDisplay(context.SettingsButton.Display);
            findRiderButton.SetDisplay(context.FindRiderButton.Display);
            detailedStatsButton.SetDisplay(context.DetailedStatsToggle.Display);
            followFirstRiderButton.SetDisplay(context.FollowFirstRiderToggle.Display);
            sensorsButton.SetDisplay(context.SensorsButton.Display);
            customizeButton.SetDisplay(context.CustomizeButton.Display);
            editPacePartnersButton.SetDisplay(context.EditPacePartners.Display);
            // The new indicator shows only when ShowNewIndicator exists and returns true.
            editPacePartnersButton.AssertQ("NewIndicator").SetDisplay(context.EditPacePartners.ShowNewIndicator?.Invoke() ?? false);
            hideInterfaceButton.SetDisplay(context.HideInterfaceToggle.Display);
            focusModeButton.SetDisplay(context.FocusModeToggle.Display);
            mapViewKeepNorthUpButton.SetDisplay(context.MapViewKeepNorthUpToggle.Display);

            // update features soft enabled/disabled
            settingsButton.SetSoftEnabled(context.SettingsButton.Enable?.Invoke() ?? true);
            findRiderButton.SetSoftEnabled(context.FindRiderButton.Enable?.Invoke() ?? true);
            detailedStatsButton.SetSoftEnabled(context.DetailedStatsToggle.Enable?.Invoke() ?? true);
            followFirstRiderButton.SetSoftEnabled(context.FollowFirstRiderToggle.Enable?.Invoke() ?? true);
            sensorsButton.SetSoftEnabled(context.SensorsButton.Enable?.Invoke() ?? true);
            customizeButton.SetSoftEnabled(context.CustomizeButton.Enable?.Invoke() ?? true);
            editPacePartnersButton.SetSoftEnabled(context.EditPacePartners.Enable?.Invoke() ?? true);
            hideInterfaceButton.SetSoftEnabled(context.HideInterfaceToggle.Enable?.Invoke() ?? true);
            focusModeButton.SetSoftEnabled(context.FocusModeToggle.Enable?.Invoke() ?? true);
            mapViewKeepNorthUpButton.SetSoftEnabled(context.MapViewKeepNorthUpToggle.Enable?.Invoke() ?? true);

            // update training mode features
            if (!context.PauseButton.Display) {
                pauseButton.SetDisplay(false);
                resumeButton.SetDisplay(false);
                endButton.SetDisplay(true);
            }

            // Runs last so navigation is refreshed against the final button visibility.
            navigation.RefreshOrFocusDefault();
        }
    }
}
