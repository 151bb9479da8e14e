/*
 * Shows a preview of the workout-adjustment controls for one training type and lets the user
 * switch the pause and kudos buttons on or off. LoadViews binds the preview widgets, toggles and
 * done button and makes the previews inert. Init then stores the variant, training type and
 * callback and primes the widgets. Because Init calls methods on widgets created in LoadViews,
 * LoadViews must run first. Each toggle writes its setting at once and calls Reload, which reads
 * both settings back and refreshes every preview.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.User;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.WorkoutAdjustment.Customization
{
public class WorkoutAdjustmentCustomizationScreen : UitkScreen, IScaling<DashboardScaling>
{
	private IRideScreenCustomizationManager customizationManager;
	private IUserSettingsManager userSettingsManager;
	private Button doneButton;
	private VisualElement pauseWidget;
	private VisualElement kudosWidget;
	private PowerControlWorkoutAdjustWidget powerAdjustmentWidget;
	private SlopeControlWorkoutAdjustWidget slopeAdjustmentWidget;
	private WorkoutAdjustmentWidget workoutAdjustmentWidget;
	private Toggle pauseToggle;
	private Toggle kudosToggle;
	private RideScreenVariant rideScreenVariant;
	private ActivityTrainingType trainingType;
	private Action onChanged;
	/// <summary>
	/// Reads and writes the pause setting stored for the current variant in the customization
	/// manager, so Reload always sees the stored value rather than a cached one.
	/// </summary>
	private bool PauseEnabled
	{
		get { return customizationManager.GetPauseButtonWidget(rideScreenVariant).PauseButtonVisibility; }
		set
		{
			customizationManager.SetPauseButtonWidget(rideScreenVariant, x => x.PauseButtonVisibility = value);
		}
	}

	/// <summary>
	/// The kudos setting lives in local user settings and is not tied to the ride screen variant.
	/// </summary>
	private bool KudosEnabled
	{
		get { return userSettingsManager.GetLocalSettings().KudosEnabled; }
		set { userSettingsManager.SaveLocalSettings(s => s.KudosEnabled = value); }
	}

	public override string AnalyticName => "workout-adjustment-customization";

	public void Init(RideScreenVariant variant, ActivityTrainingType trainingType,Action onChangedAction)
	{
		rideScreenVariant = variant;
		onChanged = onChangedAction;
		this.trainingType = trainingType;
		customizationManager = IoC.Get<IRideScreenCustomizationManager>();
		userSettingsManager = IoC.Get<IUserSettingsManager>();
		workoutAdjustmentWidget.MockInit(rideScreenVariant);
		powerAdjustmentWidget.MockInit(rideScreenVariant);
		slopeAdjustmentWidget.MockInit(rideScreenVariant);
		Reload();
	}

	protected override void LoadViews()
	{
		base.LoadViews();
		VisualElement widgetsBox = root.AssertQ("Widgets");
		pauseWidget = widgetsBox.AssertQ("PauseButtonWidget");
		kudosWidget = widgetsBox.AssertQ("KudosSimpleButtonWidget");
		workoutAdjustmentWidget = new WorkoutAdjustmentWidget(widgetsBox.AssertQ("WorkoutAdjustmentWidget"));
		powerAdjustmentWidget = new PowerControlWorkoutAdjustWidget(widgetsBox.AssertQ("PowerAdjustmentWidget"));
		slopeAdjustmentWidget = new SlopeControlWorkoutAdjustWidget(widgetsBox.AssertQ("SlopeAdjustmentWidget"));
		VisualElement options = root.AssertQ("OptionsBox");
		pauseToggle = options.AssertQ("Pause").AssertQ<Toggle>("Toggle");
		kudosToggle = options.AssertQ("Kudos").AssertQ<Toggle>("Toggle");
		doneButton = root.AssertQ<Button>("DoneButton");
		
		// The previews are for display only, so picking is turned off on their children and their
		// buttons cannot take focus. This keeps clicks and navigation away from them.
		pauseWidget.DeactivateChildrenPicking(false);
		pauseWidget.AssertQ<Button>().focusable = false;
		kudosWidget.DeactivateChildrenPicking(false);
		kudosWidget.AssertQ<Button>().focusable = false;
		workoutAdjustmentWidget.Root.DeactivateChildrenPicking(false);
		powerAdjustmentWidget.Root.DeactivateChildrenPicking(false);
		slopeAdjustmentWidget.Root.DeactivateChildrenPicking(false);
		// Each toggle saves its new value first, so the Reload that follows reads the updated
		// setting.
		pauseToggle.RegisterValueChangedCallback(evt =>
		{
			PauseEnabled = evt.newValue;
			Reload();
		});
		kudosToggle.RegisterValueChangedCallback(evt =>
		{
			KudosEnabled = evt.newValue;
			Reload();
		});
		doneButton.Clicked(Finish);
	}

	private void Reload()
	{
		bool show = PauseEnabled;
		pauseWidget.EnableInClassList("disabled", !show);
		// SetValueWithoutNotify syncs the toggle without firing its change callback, which would
		// otherwise call Reload again.
		pauseToggle.SetValueWithoutNotify(show);
		bool showKudos = KudosEnabled;
		kudosWidget.EnableInClassList("disabled", !showKudos);
		kudosToggle.SetValueWithoutNotify(showKudos);
		workoutAdjustmentWidget.UpdatePauseButtonVisibilityCustomizePreview();
		powerAdjustmentWidget.OnCustomizeUpdate();
		slopeAdjustmentWidget.OnCustomizeUpdate();
		// Only the widget matching the training type is shown. For PowerControlWorkout, the power
		// widget and pause preview show. For Workout, only the workout adjustment widget shows and
		// the standalone pause preview stays hidden.
		workoutAdjustmentWidget.SetDisplay(trainingType == ActivityTrainingType.Workout);
		powerAdjustmentWidget.SetDisplay(trainingType == ActivityTrainingType.PowerControlWorkout);
		slopeAdjustmentWidget.SetDisplay(trainingType == ActivityTrainingType.SlopeControlWorkout);
		pauseWidget.SetDisplay(trainingType == ActivityTrainingType.SlopeControlWorkout || trainingType == ActivityTrainingType.PowerControlWorkout);
	}

	protected override void SetUpNavigation(UitkNavigation navigationToSet)
	{
		navigationToSet.Default = doneButton;
		var focusableElements = root.Query().Where(x => x.focusable).ToList();
		foreach (var visualElement in focusableElements)
		{
			// Every focusable element's four directional targets are set to the root.
			visualElement.Navigation(navigation).Left(root).Right(root).Up(root).Down(root);
		}
	}

	public override void OnEscape()
	{
		// Escape closes without invoking the callback, although toggle changes have already been
		// saved.
		Close();
	}

	private void Finish()
	{
		// The null check means that without Init, Done just closes.
		onChanged?.Invoke();
		Close();
	}
}
}
