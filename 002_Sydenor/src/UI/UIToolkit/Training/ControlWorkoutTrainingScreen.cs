/*
 * Runs the in-ride screen for power-control and slope-control workouts on top of the shared
 * TrainingScreen base. LoadViews builds every widget from named elements under the UXML root and
 * wires the menu button, pause widget and shifting buttons to the controller. Init then sets up
 * the widgets with backend managers and chooses the analytics name from the training type, and
 * SetNewTraining hands the running training to each widget. Escape, pause and the menu button all
 * go through OpenMenu, which does nothing while the countdown runs. Customization creates a
 * second, controller-less copy of this screen in mock mode, lets a CustomizationScreen edit its
 * widgets, and refreshes this screen when that editor closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using ArApp.Bff.Model;
using PeldaRia.Utils;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Training.Workout.ControlWorkout;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Device.Cycling;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Career;
using Sydenor.UI.UIToolkit.Training.CountDown;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.FreeTier;
using Sydenor.UI.UIToolkit.Training.Kudos;
using Sydenor.UI.UIToolkit.Training.Main;
using Sydenor.UI.UIToolkit.Training.Menu;
using Sydenor.UI.UIToolkit.Training.Pause;
using Sydenor.UI.UIToolkit.Training.RideAlert;
using Sydenor.UI.UIToolkit.Training.Shifting;
using Sydenor.UI.UIToolkit.Training.Time;
using Sydenor.UI.UIToolkit.Training.Tutorial;
using Sydenor.UI.UIToolkit.Training.WorkoutAdjustment;
using Sydenor.UI.UIToolkit.Training.WorkoutProgress;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.Workout.Training.ControlWorkout;
using UnityEngine;
using UnityEngine.UIElements;
using ScreenSystem = Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.UIToolkit.Training
{
    public class ControlWorkoutTrainingScreen : TrainingScreen
    {
        /// <summary>
        /// Assigned in the Unity inspector and handed to MainWidget when the views are loaded.
        /// </summary>
        [SerializeField] private MainWidgetIndicators mainWidgetIndicators;

        /// <summary>
        /// Used as the analytics name only until Init replaces it with a name for the concrete
        /// workout type.
        /// </summary>
        private string screenAnalyticsName = "ControlWorkoutTrainingScreen";
        public override string AnalyticName => screenAnalyticsName;
        private ControlWorkoutTrainingScreenController Controller { get; set; }

        private Button menuButton;
        private TimeWidget timeWidget;
        private MainWidget mainWidget;
        private PowerControlWorkoutAdjustWidget powerControlAdjustWidget;
        private SlopeControlWorkoutAdjustWidget slopeControlAdjustWidget;
        private SlopeControlWorkoutProgressWidget slopeControlProgressWidget;
        private CareerWidget careerWidget;
        private CountDownWidget countDownWidget;
        private RideAlertWidget rideAlert;
        private FreeTierWidget freeTierWidget;
        private PauseButtonWidget pauseButtonWidget;
        private ShiftingWidget shiftingWidget;
        private ShiftingControlWidget shiftingControlWidget;
        private KudosSimpleButtonWidget kudosButton;

        /// <summary>
        /// Runs every frame and soft-disables the menu button while the countdown is running.
        /// OpenMenu checks IsSoftEnabled, so escape, pause and menu clicks are ignored during a
        /// countdown. The null-conditionals cover frames before LoadViews has created the button
        /// and widget.
        /// </summary>
        protected override void Update()
        {
            menuButton?.SetSoftEnabled(!(countDownWidget?.IsRunning ?? false));
        }

        /// <summary>
        /// The widgets are used here without null checks, so LoadViews must already have run.
        /// Controller must also be set, because its ride screen variant is read.
        /// </summary>
        public void Init(TrainingScreenSettings settings, HashSet<CareerTrainingSession> trainingSessions,
            CareerManager careerManager, ReverseTrial.ReverseTrialController reverseTrialController,
            DeviceSetManager deviceSetManager, IRideScreenCustomizationManager customizationManager, KudosManager kudosManager,
            IUserSettingsManager userSettingsManager)
        {
            trainingScreenSettings = settings;
            timeWidget.Init(settings);
            mainWidget.Init(Controller.RideScreenVariant, settings.Route);
            careerWidget.Init(trainingSessions, careerManager);
            freeTierWidget.Init(reverseTrialController);
            shiftingWidget.Init();
            shiftingControlWidget.Init(deviceSetManager);
            pauseButtonWidget.Init(customizationManager, Controller.RideScreenVariant, true);
            slopeControlProgressWidget.Init();
            kudosButton.Init(kudosManager, userSettingsManager, settings.CanMultiplayer() ? null : false);

            // All three workout-specific widgets start hidden. Customization later shows only the
            // ones that fit the workout type.
            powerControlAdjustWidget.SetDisplay(false);
            slopeControlAdjustWidget.SetDisplay(false);
            slopeControlProgressWidget.SetDisplay(false);

            // Any type other than the two control workouts throws. This happens after every widget
            // above has already been initialised.
            screenAnalyticsName = settings.ActivityTrainingType switch
            {
                ActivityTrainingType.PowerControlWorkout => "power-control-workout-training",
                ActivityTrainingType.SlopeControlWorkout => "slope-control-workout-training",
                _ => throw new ArgumentOutOfRangeException(
                    nameof(settings.ActivityTrainingType),
                    $"Unsupported ActivityTrainingType: {settings.ActivityTrainingType}"
                )
            };
        }

        /// <summary>
        /// Each `as` cast gives null when the training is the other kind. For example, a
        /// PowerControlWorkoutTraining passes null to both slope widgets, and the power adjust
        /// widget gets the real training.
        /// </summary>
        public override void SetNewTraining(IRealRiderTraining<Sydenor.Backend.Training.Riders.BaseRouteRider> training)
        {
            mainWidget.SetTraining(training);
            timeWidget.SetTraining(training);
            powerControlAdjustWidget.SetTraining(training as PowerControlWorkoutTraining);
            slopeControlAdjustWidget.SetTraining(training as SlopeControlWorkoutTraining);
            slopeControlProgressWidget.SetTraining(training as SlopeControlWorkoutTraining);
            UpdateWidgetVisibility(false);
        }

        public override void OnEscape()
        {
            OpenMenu();
        }

        public override void PauseRide() => 
            OpenMenu();
        
        /// <summary>
        /// PopTo removes the screens stacked above this one, such as the menu, before the countdown
        /// restarts. While the countdown runs, Update soft-disables the menu button again.
        /// </summary>
        public override void ResumeRideWithCountDown()
        {
            ScreenSystem.Screens.PopTo(this);
            countDownWidget.ReStart();
        }

        public void ShowShiftingControls(bool display)
        {
            shiftingControlWidget?.SetDisplay(display);
        }

        /// <summary>
        /// Stores the same component in the base class's baseController and in the typed
        /// Controller, so both levels drive one controller instance.
        /// </summary>
        protected override UitkScreenController CreateController() => 
            baseController = Controller = gameObject.AddComponent<ControlWorkoutTrainingScreenController>();

        /// <summary>
        /// Builds the context again each time the menu opens. Every button is enabled. Resume goes
        /// through ResumeRideWithCountDown, so resuming also pops the menu instead of only
        /// unpausing.
        /// </summary>
        private TrainingMenuScreenContext CreateMenuScreenContext()
        {
            return new TrainingMenuScreenContext
            {
                SensorsButton = new TrainingMenuScreenContextButton(true,
                    () => { ScreenSystem.Screens.Push(CyclingPairedDevicesScreenBase.CreateScreen(true)); }),
                SettingsButton = new TrainingMenuScreenContextButton(true, () => { OpenSettingsScreen(false); }),
                CustomizeButton = new TrainingMenuScreenContextButton(true, OpenCustomizeScreen),
                PauseButton = new TrainingMenuScreenContextButton(true, Controller.PauseTraining)
                {
                    OverrideText = I18n.Get("RideScreenMenuPauseWorkout")
                },
                ResumeButton = new TrainingMenuScreenContextButton(true, ResumeRideWithCountDown)
                {
                    OverrideText = I18n.Get("RideScreenMenuResumeWorkout")
                },
                EndButton = new TrainingMenuScreenContextButton(true, () => { Controller.EndRide(true); })
                {
                    OverrideText = I18n.Get("RideScreenMenuEndWorkout")
                }
            };
        }

        /// <summary>
        /// AssertQ finds each element by its name in the screen's UXML, so the names here must
        /// match the template. Controller's handlers are subscribed here, so CreateController must
        /// have run before this.
        /// </summary>
        protected override void LoadViews()
        {
            base.LoadViews();
            menuButton = root.AssertQ<Button>("MenuButton");
            timeWidget = new TimeWidget(root.AssertQ("TimeWidget"));
            mainWidget = new MainWidget(root.AssertQ("MainWidget"), mainWidgetIndicators);
            powerControlAdjustWidget =
                new PowerControlWorkoutAdjustWidget(root.AssertQ("PowerControlWorkoutAdjustWidget"));
            slopeControlAdjustWidget =
                new SlopeControlWorkoutAdjustWidget(root.AssertQ("SlopeControlWorkoutAdjustWidget"));
            slopeControlProgressWidget =
                new SlopeControlWorkoutProgressWidget(root.AssertQ("SlopeControlWorkoutProgressWidget"));
            careerWidget = new CareerWidget(root.AssertQ("CareerWidget"));
            countDownWidget = new CountDownWidget(root.AssertQ("CountDownWidget"), false);
            rideAlert = new RideAlertWidget(root.AssertQ("RideAlertWidget"));
            freeTierWidget = new FreeTierWidget(root.AssertQ("FreeTierWidget"));
            pauseButtonWidget = new PauseButtonWidget(root.AssertQ("PauseButtonWidget"));
            shiftingWidget = new ShiftingWidget(root.AssertQ("ShiftingWidget"));
            shiftingControlWidget = new ShiftingControlWidget(root.AssertQ("ShiftingButtons"));
            kudosButton = new KudosSimpleButtonWidget(root.AssertQ("KudosWidget"));

            // The countdown stays hidden until StartCountDown starts it.
            countDownWidget.SetDisplay(false);

            menuButton.Clicked(OpenMenu);
            pauseButtonWidget.OnPauseClicked += Controller.PauseTraining;
            shiftingControlWidget.SetActions(Controller.HandleIncrease, Controller.HandleDecrease);

            // The first visibility pass uses the inactive state, since no training has been set
            // yet.
            UpdateWidgetVisibility(true);
        }

        /// <summary>
        /// Extends the base visibility rules so the menu button follows the same uiHidden flag as
        /// the rest of the ride UI.
        /// </summary>
        protected override void UpdateWidgetVisibility(bool inactive)
        {
            base.UpdateWidgetVisibility(inactive);
            menuButton.EnableInClassList("ui-hidden", uiHidden);
        }

        /// <summary>
        /// The menu button is the default focus. Every visible widget's root, plus the menu button,
        /// is offered as a target in all four directions. Only the visible widgets that are
        /// UitkTemplateScript instances get nested navigation inside them.
        /// </summary>
        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            navigationToSet.Default = menuButton;

            var activeElements = Widgets.Where(IsWidgetVisible).OfType<UitkTemplateScript>().ToList();

            var activeContainers = Widgets.Where(IsWidgetVisible)
                .Select(x => x.Root)
                .Append(menuButton)
                .ToList();

            menuButton.Navigation(navigationToSet)
                .Left(activeContainers)
                .Down(activeContainers);

            foreach (var activeElement in activeElements)
            {
                activeElement.AutoNestedNavigation(navigation, activeContainers, activeContainers, activeContainers,
                    activeContainers);
            }
        }
        
        /// <summary>
        /// Bails out while the menu button is soft-disabled, for example during a countdown.
        /// </summary>
        private void OpenMenu()
        {
            if (!menuButton.IsSoftEnabled())
            {
                return;
            }
            
            // Reuses a menu that is already on the stack, so a second open refreshes it instead of
            // stacking a duplicate.
            var menu = UIController.Instance.ScreenStack.GetScreen<TrainingMenuScreen>();
            var menuScreenActive = menu != null;
            if (menu == null)
                menu = UitkScreensManager.Instance.InstantiateScreen<TrainingMenuScreen>();

            // The context is set before the screen stack changes, so the menu has its buttons
            // before it becomes the top screen.
            menu.Init(CreateMenuScreenContext());
            // Clears screens above the existing menu, or above this screen when no menu exists
            // yet. The predicate singles out tutorial screens for the pop.
            ScreenSystem.Screens.PopAbove(menuScreenActive ? menu : this, x => x is TutorialScreen);
            
            if (!menuScreenActive)
                ScreenSystem.Screens.Push(menu);

            // Paused stats are only requested while paused. Otherwise the menu is just switched to
            // its unpaused state.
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
            Func<float, bool> onCountDownUpdateFunc = null) =>
            countDownWidget.Start(training, newCountDown, onCountDownUpdateFunc);

        public override void ShowStartTrainingDialog()
        {
            ShowDialog(new StartWorkoutDialog(Controller.StartTraining), false);
        }

        /// <summary>
        /// Hides only the start-workout dialog, so another dialog that is showing stays open.
        /// </summary>
        public override void HideStartTrainingDialog()
        {
            if (CurrentDialog is StartWorkoutDialog)
            {
                HideCurrentDialog();
            }
        }
        
        public void ShowRideAlert(RideAlertData data) => 
            rideAlert.PushAlert(data);

        private void OpenCustomizeScreen()
        {
            var mockedTraningScreen = UitkScreensManager.Instance.InstantiateScreen<ControlWorkoutTrainingScreen>();
            mockedTraningScreen.name += "(Customization mock)";
            ScreenSystem.Screens.Push(mockedTraningScreen);
            mockedTraningScreen.InitMockMode(Controller.RideScreenVariant);
            UnityEngine.Object.DestroyImmediate(mockedTraningScreen.BaseController);

            var widgetsOriginal = mockedTraningScreen.Widgets.OfType<UitkTemplateScript>().ToList();
            // Power-control workouts hide both slope widgets from the editor. Every other type
            // hides the power adjust widget. The SetDisplay calls below match the copy's visible
            // widgets to the same choice.
            var filter = trainingScreenSettings.ActivityTrainingType == ActivityTrainingType.PowerControlWorkout
                ? widgetsOriginal.Where(w => w is not (SlopeControlWorkoutAdjustWidget
                    or SlopeControlWorkoutProgressWidget))
                : widgetsOriginal.Where(w => w is not PowerControlWorkoutAdjustWidget);
            var widgets = filter.ToList();

            mockedTraningScreen.slopeControlAdjustWidget.SetDisplay(
                trainingScreenSettings.ActivityTrainingType != ActivityTrainingType.PowerControlWorkout);
            mockedTraningScreen.powerControlAdjustWidget.SetDisplay(
                trainingScreenSettings.ActivityTrainingType == ActivityTrainingType.PowerControlWorkout);
            // Lets the pause button be edited in the mock, even though it is an in-ride control.
            mockedTraningScreen.pauseButtonWidget.AllowCustomization = true;

            var customizationScreen = UitkScreensManager.Instance.InstantiateScreen<CustomizationScreen>();
            customizationScreen.SetWidgets(Controller.RideScreenVariant, widgets);
            // On close, the mock is closed and this real screen takes on the mock's inactive state
            // for visibility. Each customization-aware widget is then told to reload its settings.
            customizationScreen.OnClose = () =>
            {
                mockedTraningScreen.Close();
                UpdateWidgetVisibility(mockedTraningScreen.TrainingUiInactive);
                Widgets.OfType<ICustomizableAffected>().ToList().ForEach(w => w.OnCustomizeUpdate());
            };
            // While editing, changes only re-run visibility on the mock, not on the real screen
            // behind it.
            customizationScreen.OnWidgetVisibilityUpdate = () =>
                mockedTraningScreen.UpdateWidgetVisibility(mockedTraningScreen.TrainingUiInactive);
            ScreenSystem.Screens.Push(customizationScreen);
        }
        
        /// <summary>
        /// Puts the copy into mock mode. It gets a background image in place of the live scene, the
        /// menu button is hidden, and every mock-capable widget fills itself with sample data for
        /// the given ride screen variant.
        /// </summary>
        private void InitMockMode(RideScreenVariant variant)
        {
            mockMode = true;
            root.AssertQ("ScreenBackground").AddToClassList("background-image");
            menuButton.SetDisplay(false);
            Widgets.OfType<ICustomizableMock>().ForEach(x => x.MockInit(variant));
            UpdateWidgetVisibility(false);
        }
    }
}
