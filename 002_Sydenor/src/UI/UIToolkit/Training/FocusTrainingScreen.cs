/*
 * Runs the focus-mode route training screen. It builds wrapper widgets over named elements of the
 * UI Toolkit tree and wires them to a RouteTrainingScreenController that is added as a component.
 * As the ride moves through countdown, warm-up, riding, cool-down and finish, it shows and hides
 * the matching widgets. Init and SetNewTraining call into widgets that LoadViews creates, and
 * Update and LoadViews read Controller, which CreateController sets. The menu, settings, sensors,
 * dialogs and ride-next screens are pushed onto the shared screen stack, with controller methods
 * passed to them as callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.Recommendation.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Device.Cycling;
using Sydenor.UI.ReverseTrial;
using Sydenor.UI.Training.AR;
using Sydenor.UI.Training.Climbs;
using Sydenor.UI.Training.RouteSegments;
using Sydenor.UI.Training.Splits;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.RideNext;
using Sydenor.UI.UIToolkit.Training.FocusMode;
using Sydenor.UI.UIToolkit.Training.Main;
using Sydenor.UI.UIToolkit.Training.Menu;
using Sydenor.UI.UIToolkit.Training.Profile;
using Sydenor.UI.UIToolkit.Training.RideAlert;
using Sydenor.UI.UIToolkit.Training.Shifting;
using Sydenor.UI.UIToolkit.Training.CountDown;
using Sydenor.UI.Training;
using UnityEngine;

namespace Sydenor.UI.UIToolkit.Training
{
    /// <summary>
    /// Route training screen for focus mode, implementing IRouteTrainingScreen so route training
    /// logic can drive its dialogs, warm-up, cool-down and ride-next flow.
    /// </summary>
    public class FocusTrainingScreen : TrainingScreen, IRouteTrainingScreen
    {
        /// <summary>
        /// Assigned in the inspector and handed to FocusModeWidgets when LoadViews builds it.
        /// </summary>
        [SerializeField] private MainWidgetIndicators mainWidgetIndicators;

        /// <summary>
        /// The widget wrappers below are null until LoadViews creates them from elements found by
        /// name under root.
        /// </summary>
        private RouteProfileWidget profileWidget;
        private CountDownWidget countDownWidget;
        private FinishedPopUp finishedPopUp;
        private FocusModeWarmupWidget warmUpWidget;
        private FocusModeRideControlWidget rideControlWidget;
        private FocusModeCooldownWidget cooldownWidget;
        private ShiftingControlWidget shiftingControlWidget;
        private FocusModeWidgets widgets;
        
        public override string AnalyticName => "focus-route-training";
        /// <summary>
        /// Minimum and maximum are both 1920x1080, so the reference resolution is fixed at that
        /// size.
        /// </summary>
        protected override Vector2Int? MinimumReferenceResolution => new(1920, 1080);
        protected override Vector2Int? MaximumReferenceResolution => new(1920, 1080);
        /// <summary>
        /// Set only in CreateController, and always the same object as baseController.
        /// </summary>
        private RouteTrainingScreenController Controller { get; set; }
        /// <summary>
        /// Returns the menu instance already on the stack, or null; OpenMenu uses that null to
        /// decide whether to build a new one.
        /// </summary>
        private TrainingMenuScreen MenuScreen => UIController.Instance.ScreenStack.GetScreen<TrainingMenuScreen>();
    
        protected override void Awake()
        {
            base.Awake();
            
            KeepActive = true;
        }

        protected override void Update()
        {
            // Ride controls show only when no countdown is running and neither warm-up nor
            // cool-down is active; a null countdown widget counts as not running. For example, a
            // running countdown gives false even outside warm-up.
            var rideControlVisible = !(countDownWidget?.IsRunning ?? false) && !Controller.IsWarmUpOrCoolDownActive;
            // Returning when nothing changed avoids calling SetDisplay and ReScan on every frame.
            if (rideControlVisible == rideControlWidget.GetDisplay())
            {
                return;
            }
            
            rideControlWidget.SetDisplay(rideControlVisible);
            ReScan();
        }

        public void Init(TrainingScreenSettings settings, RidersUpdateResolver updateResolver, HashSet<CareerTrainingSession> trainingSessions, CareerManager careerManager, RouteSegmentsController routeSegmentsController, RouteClimbsController routeClimbsController, IRideScreenCustomizationManager rideCustomizationManager, ReverseTrialController reverseTrialController, SplitsController splitsController, TrainingARController arController, KudosManager kudosManager, IUserSettingsManager userSettingsManager, IRouteManager routeManager, DeviceSetManager deviceSetManager)
        {
            // Kept for later use: the continue dialog and the ride-next screen read its FocusMode.
            trainingScreenSettings = settings;
            widgets.Init(settings.Route, rideCustomizationManager);
            // The leader id is null when settings hold no group ride.
            profileWidget.Init(settings.Route, updateResolver, settings.CanPinDrag(), null, null, settings.GroupRide?.LeaderId, splitsController, false);
            // OpenMenu is passed in so the widget's menu button goes through the same checks as
            // Escape and PauseRide.
            rideControlWidget.Init(Controller, settings, splitsController, trainingSessions, careerManager, rideCustomizationManager, reverseTrialController, OpenMenu);
            
            shiftingControlWidget.Init(deviceSetManager);
            
            UpdateWidgetVisibility(true);
        }

        public override void SetNewTraining(IRealRiderTraining<BaseRouteRider> training)
        {
            // training may be null; the widgets then receive a null rider.
            var mainRider = training?.MainRider;
            
            rideControlWidget.SetTraining(training);
            profileWidget.SetRider(mainRider);
            
            widgets.SetRider(mainRider);
            
            // Passes true only when the training is cleared, the same flag Init and LoadViews
            // pass.
            UpdateWidgetVisibility(training == null);
        }

        public override void OnEscape()
        {
            OpenMenu();
        }

        public override void PauseRide()
        {
            // While the start-over or teleport dialog is current, a pause request does not open
            // the menu over it.
            if (CurrentDialog is StartOverOrTeleportDialog)
            {
                return;
            }

            OpenMenu();
        }

        public void BringToFront()
        {
            // Removes every screen stacked above this one so it becomes the top screen.
            Screens.PopTo(this);
        }
        
        public void ShowShiftingControls(bool display)
        {
            // The null check covers calls made before LoadViews has created the widget; ReScan
            // still runs either way.
            shiftingControlWidget?.SetDisplay(display);
            ReScan();
        }

        protected override UitkScreenController CreateController()
        {
            // A single assignment stores the component in both baseController and Controller.
            return baseController = Controller = gameObject.AddComponent<RouteTrainingScreenController>();
        }
        
        private TrainingMenuScreenContext CreateMenuScreenContext()
        {
            // The flags and labels are computed once, when OpenMenu first instantiates the menu
            // screen; a menu already on the stack keeps the context it was built with. Pause is
            // offered only for a training that is not prepared and not competitive, and the End
            // label picks between the group ride, race and normal ride texts.
            return new TrainingMenuScreenContext
            {
                SensorsButton = new TrainingMenuScreenContextButton(true, () =>
                {
                    Screens.Push(CyclingPairedDevicesScreenBase.CreateScreen(false));
                }),
                SettingsButton = new TrainingMenuScreenContextButton(true, () =>
                {
                    // The main rider is read at click time, not when the menu is built.
                    OpenSettingsScreen(Controller.Training.MainRider.RealityLevelModified);
                }),
                CustomizeButton = new TrainingMenuScreenContextButton(false, null),
                FindRiderButton = new TrainingMenuScreenContextButton(false, null),
                HideInterfaceToggle = new TrainingMenuScreenContextToggleButton(false),
                MapViewKeepNorthUpToggle = new TrainingMenuScreenContextToggleButton(false),
                PauseButton = new TrainingMenuScreenContextButton(!Controller.Training.IsPrepared && !Controller.IsCompetitiveMode, Controller.PauseTraining),
                ResumeButton = new TrainingMenuScreenContextButton(true, Controller.ResumeTraining),
                EndButton = new TrainingMenuScreenContextButton(true, Controller.EndRide) { OverrideText = (Controller.IsCompetitiveMode ? (Controller.IsGroupRide ? I18n.Training.Get("endGroupRideButton", true) : I18n.Training.Get("endRaceButton", true)) : I18n.Training.Get("endTheRideButton", true)) }
            };
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            
            // Dragging on the profile moves the main rider through the controller.
            profileWidget = new RouteProfileWidget(root.AssertQ("RouteProfileWidget"), Controller.ChangeMainRiderPosition);
            countDownWidget = new CountDownWidget(root.AssertQ("CountDownWidget"));
            finishedPopUp = new FinishedPopUp(root.AssertQ("FinishedPopUp"));
            warmUpWidget = new FocusModeWarmupWidget(root.AssertQ("FocusModeWarmupWidget"));
            rideControlWidget = new FocusModeRideControlWidget(root.AssertQ("FocusModeRideControlWidget"));
            cooldownWidget = new FocusModeCooldownWidget(root.AssertQ("FocusModeCooldownWidget"));
            // Wraps the element named "ShiftingButtons".
            shiftingControlWidget = new ShiftingControlWidget(root.AssertQ("ShiftingButtons"));
            // The increase and decrease buttons call straight into the controller.
            shiftingControlWidget.SetActions(Controller.HandleIncrease, Controller.HandleDecrease);
            var assertedFocusWidgets = root.AssertQ("FocusWidgets");
            widgets = new FocusModeWidgets(assertedFocusWidgets, mainWidgetIndicators);
            
            // These panels start hidden; the countdown, warm-up, cool-down and finish flows change
            // them later.
            countDownWidget.SetDisplay(false);
            finishedPopUp.SetDisplay(false);
            warmUpWidget.SetDisplay(false);
            cooldownWidget.SetDisplay(false);
            // The controller polls this func to learn whether the player marker is being dragged,
            // so it always reads the current profileWidget field.
            Controller.CurrentlyDraggingPlayerPositionFunc = () => profileWidget.DraggingPlayerPosition;

            UpdateWidgetVisibility(true);
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            // The order matters: the first displayed widget becomes the default focus. During
            // warm-up, warmUpWidget is first and visible, so it gets focus. If none is displayed,
            // Default is null.
            var widgetsList = new UitkTemplateScript[] { warmUpWidget, rideControlWidget, cooldownWidget, widgets, profileWidget, shiftingControlWidget };
            var widgetsVisual = widgetsList.Where(x => x.GetDisplay()).Select(x => x.Root).ToList();
            navigationToSet.Default = widgetsVisual.FirstOrDefault();
            foreach (var widget in widgetsList)
            {
                // Every widget receives the same list of visible roots for all four directions, so
                // navigation can move between any of the widgets that are shown.
                widget.AutoNestedNavigation(navigation, widgetsVisual, widgetsVisual, widgetsVisual, widgetsVisual);
            }
        }

        private void OpenMenu()
        {
            // The menu is blocked while the ride controls are hidden (countdown, warm-up or
            // cool-down) or while their menu button is soft-disabled. This check also gates
            // OnEscape and PauseRide.
            if (!rideControlWidget.GetDisplay() || !rideControlWidget.IsMenuButtonSoftEnabled)
            {
                return;
            }
            
            var screen = MenuScreen;
            // Captured before instantiation, so only a newly created screen is pushed and an
            // existing one is not added to the stack twice.
            var isAlreadyThere = screen != null;
            if (screen == null)
            {
                screen = UitkScreensManager.Instance.InstantiateScreen<TrainingMenuScreen>();
                screen.Init(CreateMenuScreenContext());
            }

            if (!isAlreadyThere)
            {
                Screens.Push(screen);
            }

            // A paused ride fills the menu with the pause stats; otherwise the menu is set to not
            // paused.
            if (Controller.IsPaused)
            {
                screen.SetPauseData(Controller.GetPausedStats());
                screen.SetPaused(true);
                return;
            }
            
            screen.SetPaused(false);
        }
        
        public void ShowEndTrainingConfirmationDialog(Action continueAction, Action endAction)
        {
                // Defaults are a null description and the general continue label. Only the solo
                // race case replaces both.
                string title, description = null, button1Label = I18n.General.Get("continueButton", true), button2Label;
                if (Controller.IsCompetitiveMode)
                {
                    if (Controller.IsGroupRide)
                    {
                        title = I18n.Training.Get("endGroupRideConfirmationDialogTitle", true);
                        button2Label = I18n.Training.Get("endGroupRideButton", true);
                    }
                    else
                    {
                        title = I18n.Training.Get("endRaceConfirmationDialogTitle", true);
                        description = I18n.Get("EndRaceDialogDescription");
                        button1Label = I18n.Get("EndRaceDialogContinue");
                        button2Label = I18n.Training.Get("endRaceButton", true);
                    }
                }
                else
                {
                    // In a normal ride outside tutorial mode no dialog is shown: endAction runs at
                    // once and continueAction is never called.
                    if (Controller.TutorialMode)
                    {
                        title = I18n.Get("TutorialEndDialogTitle");
                        button1Label = I18n.Get("TutorialEndDialogNo");
                        button2Label = I18n.Get("TutorialEndDialogYes");
                    }
                    else
                    {
                        endAction?.Invoke();
                        return;
                    }
                }
                
                // Button one continues in the default style, and button two ends the ride in the
                // danger style.
                var dialogData = new SimpleUitkDialog(title, description, new[]
                {
                    new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Default, button1Label, continueAction), new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Danger, button2Label, endAction)
                });

                ShowDialog(dialogData, false);
        }

        public void InitContinueFromLastPositionDialog(ITraining training, PedalingChecker pedalingChecker, Action onStartOverAction, Action onContinueAction)
        {
            // With no pedaling checker no dialog is shown and neither callback is called.
            if (pedalingChecker == null)
            {
                return;
            }
            
            ShowDialog(new ContinueFromLatestPositionOnRouteDialog(training, pedalingChecker, onStartOverAction, onContinueAction, trainingScreenSettings.FocusMode), false);
        }

        public void ShowTeleportConfirmationDialog(Action confirmAction, Action cancelAction)
        {
            // The highlighted button keeps the rider in place through cancelAction, while the
            // default-styled button moves anyway through confirmAction.
            var dialogData = new SimpleUitkDialog(I18n.Get("TeleportConfirmationDialogTitleLabel"), I18n.Get("TeleportConfirmationDialogDescription"), new[]
            {
                new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Highlight, I18n.Get("TeleportConfirmationDialogDontMoveButton"), cancelAction), new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Default, I18n.Get("TeleportConfirmationDialogMoveAnywayButton"), confirmAction)
            });
            ShowDialog(dialogData, false);
        }

        public void ShowWarmUp(RouteTraining training, WarmupTraining warmup, bool isEvent)
        {
            // The warm-up widget gets start, end, settings and sensors callbacks. The settings
            // callback reads the main rider only when it is clicked.
            warmUpWidget.Init(warmup, Controller.StartTraining, Controller.EndRide, () =>
            {
                OpenSettingsScreen(Controller.Training.MainRider.RealityLevelModified);
            }, OpenSensorsScreen);
            
            ReScan();
        }

        public void HideWarmUp()
        {
            warmUpWidget.SetDisplay(false);
        }

        public void ShowCooldown(CooldownTraining cooldown, SplitsController splitsController, bool a)
        {
            // Ending the cool-down goes through the controller's EndRide.
            cooldownWidget.Init(cooldown, Controller.EndRide);
            ReScan();
        }

        public void HideCooldown()
        {
            cooldownWidget.SetDisplay(false);
        }

        public override void StartCountDown(ITraining training, float newCountDown, Func<float, bool> onCountDownUpdateFunc = null)
        {
            countDownWidget.Start(training, newCountDown, onCountDownUpdateFunc);
        }

        public override void ShowFinishedPopUp(Func<System.Threading.Tasks.Task> finishedAction = null)
        {
            // The optional async action is handed to the pop-up before the widget visibility is
            // refreshed.
            finishedPopUp.Start(finishedAction);
            UpdateWidgetVisibility(true);
        }

        public void ShowRideNextScreen(RideNextRecommendationViewModel data)
        {
            // A new ride-next screen is instantiated on every call.
            var rideNextScreen = UitkScreensManager.Instance.InstantiateScreen<RideNextScreen>();
            rideNextScreen.Init(data, trainingScreenSettings.FocusMode);
            rideNextScreen.OnEnd += () =>
            {
                Action(() => Controller.Close());
            };
            rideNextScreen.OnRideAgain += () => 
            {
                Action(() => Controller.RideRouteAgain());
            };
            rideNextScreen.OnRideRoute += id => 
            {
                Action(() => Controller.RideNextRoute(id));
            };
            rideNextScreen.OnRideWorkout += (workoutId, routeId) => 
            {
                Action(() => Controller.RideNextWorkout(workoutId, routeId));
            };
            Screens.Push(rideNextScreen);
            return;

            // Closes the ride-next screen before the controller action runs, so closing the
            // training or starting the next ride happens after the screen is gone.
            void Action(System.Action action)
            {
                rideNextScreen.Close();
                action();
            }
        }
        
        private void OpenSensorsScreen()
        {
            Screens.Push(CyclingPairedDevicesScreenBase.CreateScreen(false));
        }

        public override void HandleUserBanned(string userName, bool isMainRider)
        {
        }

        public void ShowRideAlert(RideAlertData data)
        {
            
        }

        public void ShowEndOnlineRaceConfirmationDialog()
        {
            
        }
        
        public void CompAppToggleHideUI()
        {
            
        }
    }
}
