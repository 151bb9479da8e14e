/*
 * Drives the pause, skip and resistance-adjust buttons of a workout, plus a label showing how far
 * the effort multiplier is from 100%. Init supplies the effort and FTP-test controllers, and
 * SetTraining supplies the workout. Events from the training, the effort controller and the
 * FTP-test controller all route to UpdateWidget, which recomputes which buttons are enabled and
 * redraws the label. Adjust presses and CompApp power actions go through the effort controller and
 * fire analytics events. Init must run before SetTraining gets a training: EnableControls reads
 * effortController once a training is set, and SetTraining subscribes to the FTP-test controller
 * only if it is already there.
 */
using System;
using System.Linq;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Analytics;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.UI.UIToolkit.Training.WorkoutAdjustment.Customization;
using Sydenor.UI.Workout.Training;
using Sydenor.UI.Workout.Training.FtpTest;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.WorkoutAdjustment
{
    public class WorkoutAdjustmentWidget : UIToolkit.Common.Elements.Utils.UitkTemplateScript,
        ITrainingScreenWidget, ICustomizableEditation, ICustomizableAffected, ICustomizableMock,
        Caliburn.Micro.IHandle<CompAppActionMessage>
    {
        public Action OnPauseButtonClick { get; set; }
        public Action OnSkipToggleClick { get; set; }
        
        public Button SkipButton { get; }

        private readonly Button adjustIncreaseButton;
        private readonly Button adjustDecreaseButton;
        private readonly Button pauseButton;

        private readonly Label adjustedValueLabel;
        
        private IWorkoutFtpTestController ftpTestController;
        private WorkoutEffortController effortController;

        private WorkoutTraining training;
        private readonly IRideScreenCustomizationManager customizationManager;
        private RideScreenVariant rideScreenVariant;
        
        /// <summary>
        /// Read from the customization manager on each use, so a changed setting applies on the
        /// next visibility update.
        /// </summary>
        private bool PauseButtonAllowed => customizationManager.GetPauseButtonWidget(rideScreenVariant).PauseButtonVisibility;

        public WorkoutAdjustmentWidget(VisualElement root) : base(root)
        {
            rideScreenVariant = RideScreenVariant.Workout;
            customizationManager = Caliburn.Micro.IoC.Get<IRideScreenCustomizationManager>();
            
            var controls = root.AssertQ("AdjustmentControls");
            
            adjustIncreaseButton = controls.AssertQ<Button>("Increase");
            adjustDecreaseButton = controls.AssertQ<Button>("Decrease");
            pauseButton = controls.AssertQ<Button>("PauseButton");
            SkipButton = controls.AssertQ<Button>("Skip");
            
            adjustedValueLabel = root.AssertQ("AdjustedValueBox").AssertQ<Label>("Label");
            
            // Pause and skip only forward to the callbacks set by the owner; a null callback makes
            // the click do nothing.
            pauseButton.Clicked(() => OnPauseButtonClick?.Invoke());
            SkipButton.Clicked(() => OnSkipToggleClick?.Invoke());
            
            // Adjust buttons are given their action with a 1000 ms delay and a 400 ms interval.
            adjustIncreaseButton.Clicked(AdjustIncrease, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(400));
            adjustDecreaseButton.Clicked(AdjustDecrease, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(400));
        }

        public void Init(WorkoutEffortController workoutEffortController, IWorkoutFtpTestController workoutFtpTestController)
        {
            ftpTestController = workoutFtpTestController;
            effortController = workoutEffortController;
            
            effortController.OnWorkoutModified += (_) => UpdateWidget();

            EnableControls();
            // The label starts hidden; UpdateResistance shows it once the multiplier differs from
            // 1.
            adjustedValueLabel.SetDisplay(false);
        }

        public void SetTraining(WorkoutTraining newTraining)
        {
            training = newTraining;

            // A null training adds no handler, and the UpdateWidget call below then hides the
            // widget.
            if (training != null)
                training.StateChanged += (_) => UpdateWidget();

            if (ftpTestController != null)
                ftpTestController.TestInfoViewUpdateAction += (_) => UpdateWidget();

            UpdateWidget();
        }

        private void UpdateWidget()
        {
            EnableControls();
            UpdateResistance();
        }

        private void EnableControls()
        {
            // Without a training, skip and adjust are soft-disabled and the widget is hidden; the
            // pause button's state is left as it was.
            if (training == null)
            {
                SkipButton.SetSoftEnabled(false);
                adjustDecreaseButton.SetSoftEnabled(false);
                adjustIncreaseButton.SetSoftEnabled(false);

                SetDisplay(false);
                return;
            }

            SetDisplay(true);
            UpdatePauseButtonVisibility();
            
            pauseButton.SetSoftEnabled(training.State == TrainingState.Running);
            // During an FTP test the controller decides whether skipping is allowed; otherwise
            // skipping is allowed only while running.
            SkipButton.SetSoftEnabled(training.Workout.IsFtpTest ? ftpTestController.SegmentControlButtonsEnabled : training.State == TrainingState.Running);

            var adjustButtonsEnabled = AdjustButtonsEnabled;
            // Each adjust button also greys out when the multiplier is at its own limit, even
            // while adjusting is otherwise allowed.
            adjustDecreaseButton.SetSoftEnabled(!effortController.MultiplicatorAtMinimum & adjustButtonsEnabled);
            adjustIncreaseButton.SetSoftEnabled(!effortController.MultiplicatorAtMaximum & adjustButtonsEnabled);
        }

        // During an FTP test the controller decides, otherwise resistance is only adjustable while
        // running.
        private bool AdjustButtonsEnabled => training.Workout.IsFtpTest ? ftpTestController.ResistanceButtonsEnabled : training.State == TrainingState.Running;

        private void AdjustIncrease()
        {
            // The old multiplier is read before the controller changes it, so the event records
            // both ends. A step from 1 to 1.05 logs increase/from/1/to/1.05.
            var oldValue = training.EffortMultiplicator;
            effortController.IncreaseResistance();
            
            (ParentScreen.AnalyticName + "/resistance-adjustment").Fire($"increase/from/{oldValue}/to/{training.EffortMultiplicator}");
        }
        
        private void AdjustDecrease()
        {
            var oldValue = training.EffortMultiplicator;
            effortController.DecreaseResistance();
            
            (ParentScreen.AnalyticName + "/resistance-adjustment").Fire($"decrease/from/{oldValue}/to/{training.EffortMultiplicator}");
        }

        private void AdjustReset()
        {
            // Unlike the increase and decrease paths, reset refreshes the label directly through
            // UpdateResistance.
            effortController.ResetResistance();
            UpdateResistance();
        }

        private void UpdateResistance()
        {
            if (training == null)
                return;
            
            EnableControls();
            
            var multiplicator = (float)training.EffortMultiplicator;

            // Hidden when the multiplier is within 1% of neutral, or when an FTP-test controller
            // has its resistance buttons disabled. With no FTP-test controller, only the first
            // check applies.
            if (Mathf.Abs(multiplicator - 1.0f) < 0.01f || !(ftpTestController?.ResistanceButtonsEnabled ?? true))
            {
                adjustedValueLabel.SetDisplay(false);
                return;
            }

            adjustedValueLabel.SetDisplay(true);
            // Sign and distance from 1 as a percentage with at most one decimal: 1.05 gives "+ 5%"
            // and 0.925 gives "- 7.5%".
            adjustedValueLabel.text = $"{(multiplicator > 1 ? "+" : "-")} {Mathf.Abs(multiplicator - 1) * 100f:0.#}%";
        }

        /// <summary>
        /// CompApp actions are applied only when a training is set and the resistance buttons
        /// would be enabled.
        /// </summary>
        void Caliburn.Micro.IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            // training is checked first because AdjustButtonsEnabled dereferences
            // training.Workout.
            if (training == null || effortController == null ||
                !AdjustButtonsEnabled)
                return;

            // Action types other than these three fall through with no effect.
            switch (message.Action)
            {
                case CompAppIncomingActionType.IncreasePower:
                    AdjustIncrease();
                    break;
                case CompAppIncomingActionType.DecreasePower:
                    AdjustDecrease();
                    break;
                case CompAppIncomingActionType.ResetPower:
                    AdjustReset();
                    break;
            }
        }
        
        private void UpdatePauseButtonVisibility()
        {
            // Hidden during FTP tests or when customization turns it off; a missing training or
            // workout counts as not a test.
            var isFtpTest = training?.Workout != null && training.Workout.IsFtpTest;
            pauseButton.SetDisplay(!isFtpTest && PauseButtonAllowed);
        }
        
        public void MockInit(RideScreenVariant variant)
        {
            UpdatePauseButtonVisibility();
            
            adjustedValueLabel.SetDisplay(false);
        }

        public void UpdatePauseButtonVisibilityCustomizePreview()
        {
            // In the customization preview the button is always shown, and styled as disabled when
            // not allowed, so it stays visible.
            pauseButton.SetDisplay(true);
            pauseButton.EnableInClassList("disabled", !PauseButtonAllowed);
        }
        
        void ICustomizableEditation.OnCustomizeEdit()
        {
            var customizationScreen = UitkScreensManager.Instance.InstantiateScreen<WorkoutAdjustmentCustomizationScreen>();
            
            // The callback passed to Init reruns MockInit to refresh the pause-button preview for
            // the current variant.
            customizationScreen.Init(rideScreenVariant, Sydenor.Backend.Activity.Model.ActivityTrainingType.Workout, () =>
            {
                ((ICustomizableMock)this).MockInit(rideScreenVariant);
            });
            
            Screens.Push(customizationScreen);
        }

        void ICustomizableEditation.OnCustomizeReset()
        {
            // Restores the default pause-button customization for the current variant.
            customizationManager.SetPauseButtonWidget(rideScreenVariant, _ => PauseButtonWidgetCustomization.CreateDefault(rideScreenVariant));
        }

        void ICustomizableAffected.OnCustomizeUpdate()
        {
            UpdatePauseButtonVisibility();
        }
    }
}
