/*
 * Training screen for freestyle workouts. LoadViews builds its widgets from the cloned layout, and
 * CreateController attaches the FreeWorkoutTrainingScreenController that the rest of the class
 * uses through Controller. Init and SetNewTraining pass settings, sessions and the current
 * training into those widgets. Escape, pause and the menu button all go through OpenMenu, which
 * reuses a menu already on the screen stack or pushes a new one and mirrors the controller's pause
 * state. Customization pushes a second instance of this screen in mock mode, with its controller
 * removed, whose widgets the customization screen edits. Closing it reapplies visibility and
 * customization to this real screen.
 */
using Sydenor.Backend.Training.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Training;
using Sydenor.UI.Device.Cycling;
using Sydenor.UI.Menu.Settings;
using Sydenor.Backend.Career;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Training;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Career;
using Sydenor.UI.UIToolkit.Training.CountDown;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.Main;
using Sydenor.UI.UIToolkit.Training.Menu;
using Sydenor.UI.UIToolkit.Training.RideAlert;
using Sydenor.UI.UIToolkit.Training.Time;
using Sydenor.UI.UIToolkit.Training.WorkoutAdjust;
using Sydenor.UI.Workout.Training.FreeWorkout;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.UIToolkit.Training
{
	public class FreeStyleWorkoutTrainingScreen : TrainingScreen
	{
		#region Overlays
		
		public override string AnalyticName => "freestyle-workout-training";

		/// <summary>
		/// Assigned only in CreateController, and dereferenced without null checks by Init,
		/// OpenMenu and the menu buttons.
		/// </summary>
		private FreeWorkoutTrainingScreenController Controller { get; set; }

		[SerializeField] private MainWidgetIndicators mainWidgetIndicators;
		
		private Button menuButton;

		private TimeWidget timeWidget;
		private MainWidget mainWidget;
		private FreeStyleWorkoutAdjustWidget adjustWidget;
		private CareerWidget careerWidget;
		private CountDownWidget countDownWidget;
		private RideAlertWidget rideAlert;

		protected override void Awake()
		{
			base.Awake();
			
			KeepActive = true;
		}

		protected override void Update()
		{
			base.Update();

			//Special case when we need to disable menu button when count down timer is active to prevent players misclicking
			menuButton?.SetSoftEnabled(!(countDownWidget?.IsRunning ?? false));
		}

		/// <summary>
		/// Uses widgets created in LoadViews, so it must run after views are loaded. ARController
		/// may be null, and then the rider-title refresh is skipped.
		/// </summary>
		public void Init(TrainingScreenSettings settings, HashSet<CareerTrainingSession> trainingSessions, CareerManager careerManager)
		{
			timeWidget.Init(settings);
			mainWidget.Init(Controller.RideScreenVariant, settings.Route);
			careerWidget.Init(trainingSessions, careerManager);

			Controller.ARController?.ForceUpdateRiderTitles();
		}
		
		/// <summary>
		/// A null training gives the widgets a null rider and training. The UI is marked active
		/// either way.
		/// </summary>
		public override void SetNewTraining(IRealRiderTraining<BaseRouteRider> training)
		{
			var trainingMainRider = training?.MainRider;

			timeWidget.SetTraining(training);
			mainWidget.SetRider(trainingMainRider);
			adjustWidget.SetTraining(training);
			UpdateWidgetVisibility(false);
		}

		public override void OnEscape()
		{
			OpenMenu();
		}

		public override void PauseRide()
		{
			OpenMenu();
		}

		/// <summary>
		/// Pops every screen above this one, such as the menu or settings, before restarting the
		/// countdown.
		/// </summary>
		public override void ResumeRideWithCountDown()
		{
			UIController.Instance.ScreensController.PopTo(this);
			countDownWidget.ReStart();
		}

		protected override UitkScreenController CreateController()
		{
			// The same component is stored in the base field and the typed property, so base logic
			// and this class act on one controller.
			baseController = Controller = gameObject.AddComponent<FreeWorkoutTrainingScreenController>();
			return baseController;
		}

		private TrainingMenuScreenContext CreateMenuScreenContext()
		{
			// A new context is built on each menu open, so the lambdas bind the current
			// Controller. Ending the ride from the menu calls EndRide with true.
			return new TrainingMenuScreenContext()
			{
				SensorsButton = new TrainingMenuScreenContextButton(true, () => Screens.Push(CyclingPairedDevicesScreenBase.CreateScreen())),
				SettingsButton = new TrainingMenuScreenContextButton(true, OpenSettingsScreen),
				CustomizeButton = new TrainingMenuScreenContextButton(true, OpenCustomizeScreen),
				PauseButton = new TrainingMenuScreenContextButton(true, Controller.PauseTraining)
				{
					OverrideText = I18n.Get("RideScreenMenuPauseWorkout"),
				},
				ResumeButton = new TrainingMenuScreenContextButton(true, ResumeRideWithCountDown)
				{
					OverrideText = I18n.Get("RideScreenMenuResumeWorkout")
				},
				EndButton = new TrainingMenuScreenContextButton(true, () => Controller.EndRide(true))
				{
					OverrideText = I18n.Get("RideScreenMenuEndWorkout")
				}
			};
		}
		#endregion

		#region Visual Assets

		protected override void LoadViews()
		{
			base.LoadViews();
			
			menuButton = root.AssertQ<Button>("MenuButton");

			timeWidget = new TimeWidget(root.AssertQ("TimeWidget"));
			mainWidget = new MainWidget(root.AssertQ("MainWidget"), mainWidgetIndicators);
			adjustWidget = new FreeStyleWorkoutAdjustWidget(root.AssertQ("FreeStyleWorkoutAdjustWidget"));
			careerWidget = new CareerWidget(root.AssertQ("CareerWidget"));
			countDownWidget = new CountDownWidget(root.AssertQ("CountDownWidget"));
			rideAlert = new RideAlertWidget(root.AssertQ("RideAlertWidget"));

			// The countdown stays hidden until StartCountDown is called.
			countDownWidget.SetDisplay(false);

			menuButton.Clicked(OpenMenu);
			
			// Widgets start in the inactive state until SetNewTraining runs.
			UpdateWidgetVisibility(true);
		}

		protected override void UpdateWidgetVisibility(bool inactive)
		{
			base.UpdateWidgetVisibility(inactive);
			
			// The menu button follows the uiHidden flag that the base call has just computed.
			menuButton.EnableInClassList("ui-hidden", uiHidden);
		}

		private void OpenMenu()
		{
			// The button is soft-disabled each frame while the countdown runs, so escape and pause
			// requests are also ignored then.
			if (!menuButton.IsSoftEnabled())
			{
				return;
			}
			
			var menuScreen = UIController.Instance.ScreensController.Screens
				.FirstOrDefault(s => s is TrainingMenuScreen) as TrainingMenuScreen;

			var isMenuAlreadyOpened = menuScreen != null;
			if (menuScreen == null)
			{
				menuScreen = UitkScreensManager.Instance.InstantiateScreen<TrainingMenuScreen>();
			}
			
			menuScreen.Init(CreateMenuScreenContext());

			// If a menu already exists, screens above it are popped and nothing is pushed.
			// Otherwise everything above this screen is popped and the new menu is pushed on top,
			// so at most one menu sits on the stack.
			UIController.Instance.ScreensController.PopTo(isMenuAlreadyOpened ? menuScreen : this);
			if (!isMenuAlreadyOpened)
			{
				UIController.Instance.ScreensController.Push(menuScreen);
			}
			
			// Paused stats are fetched only when the controller is paused.
			if (Controller.IsPaused)
			{
				menuScreen.SetPauseData(Controller.GetPausedStats());
				menuScreen.SetPaused(true);
			}
			else
			{
				menuScreen.SetPaused(false);
			}
		}

		protected override void SetUpNavigation(UitkNavigation navigationToSet)
		{
			navigationToSet!.Default = menuButton;

			// Only visible widgets take part. The list of their roots plus the menu button is the
			// target set for every direction, both from the menu button and inside each widget.
			var visibleWidgets = Widgets.Where(IsWidgetVisible).OfType<UitkTemplateScript>().ToList();
			var mainWidgets = Widgets.Where(IsWidgetVisible).Select(x => x.Root).Append(menuButton).ToList();
			
			menuButton.Navigation(navigationToSet)
				.Left(mainWidgets)
				.Down(mainWidgets);
			
			foreach (var widget in visibleWidgets)
			{
				widget.AutoNestedNavigation(navigationToSet, mainWidgets, mainWidgets, mainWidgets, mainWidgets);
			}
		}

		public override void StartCountDown(ITraining training,  float newCountDown, Func<float, bool> onCountDownUpdateFunc = null)
		{
			countDownWidget.Start(training, newCountDown, onCountDownUpdateFunc);
		}

		public override void ShowStartTrainingDialog()
		{
			// The dialog's start action goes straight to the controller's StartTraining.
			ShowDialog(new StartWorkoutDialog(Controller.StartTraining), false);
		}

		public override void HideStartTrainingDialog()
		{
			// Only a start dialog is hidden, so any other dialog on screen stays open.
			if (CurrentDialog is StartWorkoutDialog)
			{
				HideCurrentDialog();
			}
		}

		public void ShowRideAlert(RideAlertData data)
		{
			rideAlert.PushAlert(data);
		}
		#endregion

		private void OpenCustomizeScreen()
		{
			// The second instance is pushed as a real screen so the customization screen can show
			// and edit live widget layouts.
			var mockedTraningScreen = UitkScreensManager.Instance.InstantiateScreen<FreeStyleWorkoutTrainingScreen>();
			mockedTraningScreen.name += "(Customization mock)";
			UIController.Instance.ScreensController.Push(mockedTraningScreen);

			mockedTraningScreen.InitMockMode(Controller.RideScreenVariant);
			// The mock keeps only its views and widgets. Its controller component is destroyed
			// right after mock setup.
			DestroyImmediate(mockedTraningScreen.BaseController);

			var screen = UitkScreensManager.Instance.InstantiateScreen<CustomizationScreen>();
			screen.SetWidgets(Controller.RideScreenVariant, mockedTraningScreen.Widgets.OfType<UitkTemplateScript>().ToList());
			// On close, the mock is removed, and this screen takes the mock's inactive state and
			// refreshes every widget affected by customization.
			screen.OnClose = () =>
			{
				mockedTraningScreen.Close();
				UpdateWidgetVisibility(mockedTraningScreen.TrainingUiInactive);
				Widgets.OfType<ICustomizableAffected>().ToList().ForEach(w => w.OnCustomizeUpdate());
			};
			screen.OnWidgetVisibilityUpdate = () =>
			{
				mockedTraningScreen.UpdateWidgetVisibility(mockedTraningScreen.TrainingUiInactive);
			};
			UIController.Instance.ScreensController.Push(screen);
		}
		
		private void OpenSettingsScreen()
		{
			var screen = SettingsScreenBase.CreateScreen();
			// Several general settings are hidden here, and the ghost-rider settings are hidden as
			// well when there is no AR controller.
			screen.HideLanguage();
			screen.SetWorkoutSpecificSettings();
			screen.HideAutoPauseSettings();
			screen.HideRealityLevelSettings();
			screen.HideMenuScaleSettings();
			
			if (Controller.ARController == null)
			{
				screen.HideGhostRidersSettings();
			}

			Screens.Push(screen);
		}

		private void InitMockMode(RideScreenVariant variant)
		{
			// Mock mode adds a background image, hides the menu button and lets each widget
			// implementing ICustomizableMock set itself up for the given variant.
			mockMode = true;

			root.AssertQ("ScreenBackground").AddToClassList("background-image");
			
			menuButton.SetDisplay(false);
			
			Widgets.OfType<ICustomizableMock>().ForEach(x => x.MockInit(variant));
			
			UpdateWidgetVisibility(false);
		}
	}
}
