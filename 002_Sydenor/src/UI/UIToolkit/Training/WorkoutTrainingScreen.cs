/*
 * Ride screen of a structured workout. LoadViews builds every widget from the UI document and
 * wires their buttons to the WorkoutTrainingScreenController. Init hands the widgets the settings
 * and the workout services, and SetNewTraining gives them the running training. CreateController
 * must have run before LoadViews and Init, since both dereference Controller. The menu button
 * opens TrainingMenuScreen and reuses one already on the stack; it is soft-disabled while the
 * countdown runs, which also makes escape and pause do nothing then. OpenCustomizeScreen builds a
 * controller-less preview copy of this screen for the customization editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.Utils;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Device.Cycling;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Career;
using Sydenor.UI.UIToolkit.Training.CountDown;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.FreeTier;
using Sydenor.UI.UIToolkit.Training.FtpTest;
using Sydenor.UI.UIToolkit.Training.Kudos;
using Sydenor.UI.UIToolkit.Training.Main;
using Sydenor.UI.UIToolkit.Training.Menu;
using Sydenor.UI.UIToolkit.Training.Pause;
using Sydenor.UI.UIToolkit.Training.RideAlert;
using Sydenor.UI.UIToolkit.Training.Shifting;
using Sydenor.UI.UIToolkit.Training.Time;
using Sydenor.UI.UIToolkit.Training.Tutorial;
using Sydenor.UI.UIToolkit.Training.WorkoutAdjustment;
using Sydenor.UI.UIToolkit.Training.WorkoutList;
using Sydenor.UI.UIToolkit.Training.WorkoutProgress;
using Sydenor.UI.Workout.Training;
using Sydenor.UI.Workout.Training.FtpTest;
using UnityEngine;
using UnityEngine.UIElements;
using ScreenSystem = Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.UIToolkit.Training
{
    /// <summary>
    /// UI Toolkit ride screen of a structured workout: the main values, the workout's progress
    /// graph and interval list, the effort adjustment and skip controls and, for FTP tests, the
    /// test's info.
    /// </summary>
    public class WorkoutTrainingScreen : TrainingScreen
    {
        [SerializeField] private MainWidgetIndicators mainWidgetIndicators;

        public override string AnalyticName => "workout-training";
        /// <summary>
        /// Set together with baseController in CreateController; null until then.
        /// </summary>
        private WorkoutTrainingScreenController Controller { get; set; }

        /// <summary>
        /// Its soft-enabled state also gates OpenMenu, so escape, pause and this button share one
        /// rule.
        /// </summary>
        private Button menuButton;
        private TimeWidget timeWidget;
        private MainWidget mainWidget;
        private WorkoutProgressWidget progressWidget;
        private WorkoutListWidget workoutListWidget;
        private WorkoutAdjustmentWidget adjustmentWidget;
        private FtpTestWidget ftpTestWidget;
        private CareerWidget careerWidget;
        private CountDownWidget countDownWidget;
        private FinishedPopUp finishedPopUp;
        private RideAlertWidget rideAlert;
        private FreeTierWidget freeTierWidget;
        private PauseButtonWidget pauseButtonWidget;
        private ShiftingWidget shiftingWidget;
        private ShiftingControlWidget shiftingControlWidget;
        private KudosSimpleButtonWidget kudosButton;

        /// <summary>
        /// Each frame the menu is soft-disabled while a countdown runs. A missing countdown widget
        /// counts as not running.
        /// </summary>
        protected override void Update()
        {
            menuButton?.SetSoftEnabled(!(countDownWidget?.IsRunning ?? false));
        }

        public void Init(TrainingScreenSettings settings, HashSet<CareerTrainingSession> trainingSessions,
            CareerManager careerManager, WorkoutEffortController effortController,
            ReverseTrial.ReverseTrialController reverseTrialController, IWorkoutFtpTestController ftpTestController,
            DeviceSetManager deviceSetManager, KudosManager kudosManager, IUserSettingsManager userSettingsManager)
        {
            // Stored before the widgets are initialised, so base screen code that reads it sees
            // the current settings.
            trainingScreenSettings = settings;
            timeWidget.Init(settings);
            // The variant comes from the controller, so Init requires CreateController to have
            // run.
            mainWidget.Init(Controller.RideScreenVariant, settings.Route, effortController);
            progressWidget.Init(settings.Workout, effortController, settings.Route);
            workoutListWidget.Init(settings.Workout, effortController, Controller.RideScreenVariant);
            adjustmentWidget.Init(effortController, ftpTestController);
            ftpTestWidget.Init(ftpTestController);
            careerWidget.Init(trainingSessions, careerManager);
            freeTierWidget.Init(reverseTrialController);
            shiftingWidget.Init();
            shiftingControlWidget.Init(deviceSetManager);
            pauseButtonWidget.Init(IoC.Get<IRideScreenCustomizationManager>(), Controller.RideScreenVariant, true);
            // Kudos gets null when the settings allow multiplayer and false otherwise.
            kudosButton.Init(kudosManager, userSettingsManager, settings.CanMultiplayer() ? null : false);
        }

        public override void SetNewTraining(IRealRiderTraining<BaseRouteRider> training)
        {
            // The `as` cast yields null for any other training type. The workout widgets then get
            // null, while the main and time widgets still get the training.
            var workoutTraining = training as WorkoutTraining;
            mainWidget.SetTraining(training);
            timeWidget.SetTraining(training);
            progressWidget.SetTraining(workoutTraining);
            workoutListWidget.SetTraining(workoutTraining);
            adjustmentWidget.SetTraining(workoutTraining);
            // Marks the training UI active now that a training is set.
            UpdateWidgetVisibility(false);
        }

        /// <summary>
        /// Escape opens the menu rather than acting directly; the menu carries pause, resume and
        /// end.
        /// </summary>
        public override void OnEscape() => OpenMenu();

        /// <summary>
        /// Pausing also goes through the menu, which shows the paused state when the controller is
        /// paused.
        /// </summary>
        public override void PauseRide() => OpenMenu();

        public override void ResumeRideWithCountDown()
        {
            // Pops everything above this screen, such as the menu, so this screen is on top again
            // before the countdown restarts.
            ScreenSystem.Screens.PopTo(this);
            countDownWidget.ReStart();
        }

        /// <summary>
        /// Null-conditional, because the widget only exists after LoadViews.
        /// </summary>
        public void ShowShiftingControls(bool display) => shiftingControlWidget?.SetDisplay(display);

        /// <summary>The ERG button switches the trainer's control mode for the workout.</summary>
        public void TriggerErgModeButtonClick() => Controller.SwitchControlMode();

        public void ShowRideAlert(RideAlertData data) => rideAlert.PushAlert(data);

        /// <summary>
        /// Both fields hold the same component: baseController serves the base screen, Controller
        /// the typed calls here.
        /// </summary>
        protected override UitkScreenController CreateController() =>
            baseController = Controller = gameObject.AddComponent<WorkoutTrainingScreenController>();

        protected override void LoadViews()
        {
            base.LoadViews();
            // AssertQ requires each element to exist in the document, unlike the optional Q
            // lookups.
            menuButton = root.AssertQ<Button>("MenuButton");
            timeWidget = new TimeWidget(root.AssertQ("TimeWidget"));
            mainWidget = new MainWidget(root.AssertQ("MainWidget"), mainWidgetIndicators);
            progressWidget = new WorkoutProgressWidget(root.AssertQ("WorkoutProgressWidget"));
            workoutListWidget = new WorkoutListWidget(root.AssertQ("WorkoutListWidget"));
            adjustmentWidget = new WorkoutAdjustmentWidget(root.AssertQ("WorkoutAdjustmentWidget"));
            ftpTestWidget = new FtpTestWidget(root.AssertQ("FtpTestWidget"));
            careerWidget = new CareerWidget(root.AssertQ("CareerWidget"));
            countDownWidget = new CountDownWidget(root.AssertQ("CountDownWidget"), false);
            finishedPopUp = new FinishedPopUp(root.AssertQ("FinishedPopUp"));
            rideAlert = new RideAlertWidget(root.AssertQ("RideAlertWidget"));
            freeTierWidget = new FreeTierWidget(root.AssertQ("FreeTierWidget"));
            pauseButtonWidget = new PauseButtonWidget(root.AssertQ("PauseButtonWidget"));
            shiftingWidget = new ShiftingWidget(root.AssertQ("ShiftingWidget"));
            shiftingControlWidget = new ShiftingControlWidget(root.AssertQ("ShiftingButtons"));
            kudosButton = new KudosSimpleButtonWidget(root.AssertQ("KudosWidget"));

            // Both overlays stay hidden until StartCountDown or ShowFinishedPopUp starts them.
            countDownWidget.SetDisplay(false);
            finishedPopUp.SetDisplay(false);

            menuButton.Clicked(OpenMenu);
            // The pause widget uses an event subscription, while the adjustment callbacks below
            // are plain assignments that replace any earlier handler.
            pauseButtonWidget.OnPauseClicked += Controller.PauseTraining;
            adjustmentWidget.OnPauseButtonClick = Controller.ToggleResumePlay;
            adjustmentWidget.OnSkipToggleClick = Controller.SkipInterval;
            // The increase and decrease buttons of the shifting controls call the controller's
            // handlers.
            shiftingControlWidget.SetActions(Controller.HandleIncrease, Controller.HandleDecrease);

            // The UI starts inactive until SetNewTraining marks it active.
            UpdateWidgetVisibility(true);
        }

        protected override void UpdateWidgetVisibility(bool inactive)
        {
            base.UpdateWidgetVisibility(inactive);
            // Runs after the base update, so the menu button follows uiHidden as the base left it.
            menuButton.EnableInClassList("ui-hidden", uiHidden);
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            // Focus starts on the menu button.
            navigationToSet.Default = menuButton;
            // Focus targets are the roots of the visible widgets plus the menu button; with three
            // visible widgets the list holds four elements.
            var activeContainers = Widgets.Where(IsWidgetVisible).Select(x => x.Root).Append(menuButton).ToList();
            // From the menu button, left and down move among those targets.
            menuButton.Navigation(navigationToSet).Left(activeContainers).Down(activeContainers);
            foreach (var activeElement in Widgets.Where(IsWidgetVisible).OfType<UitkTemplateScript>())
            {
                // Every visible template widget gets nested navigation, with the same target list
                // in all four directions.
                activeElement.AutoNestedNavigation(navigation, activeContainers, activeContainers, activeContainers, activeContainers);
            }
        }

        private TrainingMenuScreenContext CreateMenuScreenContext()
        {
            // The context is built fresh on every OpenMenu, so IsFtpTest is read when the menu
            // opens. Pause is only enabled outside FTP tests, and resume goes through the
            // countdown.
            return new TrainingMenuScreenContext
            {
                SensorsButton = new TrainingMenuScreenContextButton(true,
                    () => { ScreenSystem.Screens.Push(CyclingPairedDevicesScreenBase.CreateScreen(true)); }),
                SettingsButton = new TrainingMenuScreenContextButton(true, () => { OpenSettingsScreen(false); }),
                CustomizeButton = new TrainingMenuScreenContextButton(true, () => OpenCustomizeScreen(Controller.RideScreenVariant, this)),
                PauseButton = new TrainingMenuScreenContextButton(!Controller.IsFtpTest, Controller.PauseTraining)
                {
                    OverrideText = I18n.Get("RideScreenMenuPauseWorkout")
                },
                ResumeButton = new TrainingMenuScreenContextButton(true, ResumeRideWithCountDown)
                {
                    OverrideText = I18n.Get("RideScreenMenuResumeWorkout")
                },
                EndButton = new TrainingMenuScreenContextButton(true, () => { Controller.EndRide(); })
                {
                    OverrideText = I18n.Get("RideScreenMenuEndWorkout")
                }
            };
        }

        private void OpenMenu()
        {
            // While a countdown runs the menu can't open, whatever triggered it.
            if (!menuButton.IsSoftEnabled())
            {
                return;
            }

            // Reuses a menu already on the stack instead of creating a second one.
            var menu = UIController.Instance.ScreenStack.GetScreen<TrainingMenuScreen>();
            var menuScreenActive = menu != null;
            if (menu == null)
                menu = UitkScreensManager.Instance.InstantiateScreen<TrainingMenuScreen>();

            menu.Init(CreateMenuScreenContext());
            // Pops the screens above the open menu, or above this screen when no menu is open,
            // passing a predicate that matches tutorial screens.
            ScreenSystem.Screens.PopAbove(menuScreenActive ? menu : this, x => x is TutorialScreen);

            // Pushed only when it was not already on the stack, so the stack never holds it twice.
            if (!menuScreenActive)
                ScreenSystem.Screens.Push(menu);

            // Pause statistics are only fetched while paused; otherwise the menu is told it is not
            // paused.
            if (Controller.IsPaused)
            {
                menu.SetPauseData(Controller.GetPausedStats());
                menu.SetPaused(true);
            }
            else
            {
                menu.SetPaused(false);
            }
        }

        public override void StartCountDown(ITraining training, float newCountDown,
            Func<float, bool> onCountDownUpdateFunc = null)
        {
            // The UI is marked inactive before the countdown widget starts.
            UpdateWidgetVisibility(true);
            countDownWidget.Start(training, newCountDown, onCountDownUpdateFunc);
        }

        public override void ShowFinishedPopUp(Func<System.Threading.Tasks.Task> finishedAction = null)
        {
            // The popup is started first, then the training UI is marked inactive.
            finishedPopUp.Start(finishedAction);
            UpdateWidgetVisibility(true);
        }

        public override void ShowStartTrainingDialog() =>
            ShowDialog(new StartWorkoutDialog(Controller.StartTraining), false);

        public override void HideStartTrainingDialog()
        {
            // Only the start dialog is hidden; any other current dialog stays.
            if (CurrentDialog is StartWorkoutDialog)
            {
                HideCurrentDialog();
            }
        }

        /// <summary>
        /// Opens the customization editor on a preview copy of this screen that has no controller;
        /// on close the live screen, when given, takes over the changes.
        /// </summary>
        public static void OpenCustomizeScreen(RideScreenVariant variant, WorkoutTrainingScreen activeTrainingScreen = null)
        {
            // A second instance of this screen, used only as a preview.
            var mockedTrainingScreen = UitkScreensManager.Instance.InstantiateScreen<WorkoutTrainingScreen>();
            mockedTrainingScreen.name += "(Customization mock)";
            // Pushed before InitMockMode, and the controller is destroyed right after.
            ScreenSystem.Screens.Push(mockedTrainingScreen);
            mockedTrainingScreen.InitMockMode(variant);
            // DestroyImmediate removes the controller at once rather than at the end of the frame,
            // so the preview runs without a controller.
            DestroyImmediate(mockedTrainingScreen.BaseController);

            var customizationScreen = UitkScreensManager.Instance.InstantiateScreen<CustomizationScreen>();
            // The editor works on the preview's widgets, not on those of the live screen.
            customizationScreen.SetWidgets(variant, mockedTrainingScreen.Widgets.OfType<UitkTemplateScript>().ToList());
            customizationScreen.OnClose = () =>
            {
                // Closing the editor always closes the preview. The live screen is only refreshed
                // when one was passed in.
                mockedTrainingScreen.Close();
                if (activeTrainingScreen == null)
                    return;
                // Re-applies visibility with the live screen's current inactive state, then lets
                // every customizable widget pick up the changes.
                activeTrainingScreen.UpdateWidgetVisibility(activeTrainingScreen.TrainingUiInactive);
                activeTrainingScreen.Widgets.OfType<ICustomizableAffected>().ToList().ForEach(w => w.OnCustomizeUpdate());
            };
            // Each visibility toggle in the editor is reflected on the preview at once.
            customizationScreen.OnWidgetVisibilityUpdate = () =>
                mockedTrainingScreen.UpdateWidgetVisibility(mockedTrainingScreen.TrainingUiInactive);
            ScreenSystem.Screens.Push(customizationScreen);
        }

        private void InitMockMode(RideScreenVariant variant)
        {
            mockMode = true;
            root.AssertQ("ScreenBackground").AddToClassList("background-image");
            // The preview hides the menu and lets the pause widget itself be customised.
            menuButton.SetDisplay(false);
            pauseButtonWidget.AllowCustomization = true;
            // Each mock-capable widget gets MockInit with the variant in place of real training
            // data.
            Widgets.OfType<ICustomizableMock>().ForEach(x => x.MockInit(variant));
            // The preview shows the widgets in their active state.
            UpdateWidgetVisibility(false);
        }
    }
}
