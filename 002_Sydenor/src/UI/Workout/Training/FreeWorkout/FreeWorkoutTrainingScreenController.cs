/*
 * The controller for a free-style workout, in which the rider sets a target power and the training
 * applies it. Slider changes reach PowerChanged, and remote set-power messages go through the
 * screen's controls view, so they use the same clamp. When no video is available, the main camera
 * is switched to solid black, and its previous settings are restored on destroy. It also builds
 * the free-workout summary and paused statistics, hides the ETA, and has no shifting controls.
 */
using Sydenor.Backend.Training.Settings;
using System;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.UI.Training;
using Sydenor.Backend.Training.FreeStyleWorkout;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Menu.Model;
using Sydenor.UI.UIToolkit.Training;
using UnityEngine;

namespace Sydenor.UI.Workout.Training.FreeWorkout
{
    public class FreeWorkoutTrainingScreenController : BaseNewTrainingScreenController<FreeRideRider>, IHandle<CompAppActionMessage<CompAppSetPowerAction>>
    {
        private Camera mainCamera;

        /// <summary>
        /// These stay null unless InitVideo changes the camera, so OnDestroy restores only what was
        /// actually changed.
        /// </summary>
        private CameraClearFlags? cameraClearFlagBackup;
        private Color? cameraBackgroundColorBackup;

        public FreeStyleWorkoutTraining Training => training as FreeStyleWorkoutTraining;
        
        protected override void Awake() {
            base.Awake();
            mainCamera = Camera.main;
        }
        
        protected override void OnDestroy() {
            base.OnDestroy();
            if (cameraClearFlagBackup != null) {
                mainCamera.clearFlags = cameraClearFlagBackup.Value;
            }
            if (cameraBackgroundColorBackup != null) {
                mainCamera.backgroundColor = cameraBackgroundColorBackup.Value;
            }
        }

        protected override void InitVideo() {
            base.InitVideo();

            if (!VideoAvailable) {
                cameraClearFlagBackup = mainCamera.clearFlags;
                cameraBackgroundColorBackup = mainCamera.backgroundColor;
                mainCamera.clearFlags = CameraClearFlags.SolidColor;
                mainCamera.backgroundColor = Color.black;
            }
        }

        /// <summary>
        /// A null training is ignored, because this can be called by the slider before the training
        /// exists.
        /// </summary>
        public void PowerChanged(int newValue) {
            if (Training != null) {
                Training.TargetPower = newValue;
            }
        }
        
        /// <summary>
        /// The screen is looked up on every access. It is the component that added this controller
        /// to its GameObject.
        /// </summary>
        private FreeWorkoutTrainingScreen Screen => GetComponent<FreeWorkoutTrainingScreen>();

        public override RideScreenVariant RideScreenVariant => RideScreenVariant.Workout;

        /// <summary>
        /// Steps the target power by 5 W within 0 to 2000, as the free-style adjust widget does.
        /// </summary>
        public override void HandleDecrease() => Training.TargetPower = Math.Clamp(Training.TargetPower - 5d, 0, 2000);

        /// <summary>
        /// This mirrors HandleDecrease: +5 W, clamped to 0 to 2000. It writes to the training
        /// directly rather than through the slider.
        /// </summary>
        public override void HandleIncrease() => Training.TargetPower = Math.Clamp(Training.TargetPower + 5d, 0, 2000);

        /// <summary>
        /// Neither free-workout screen has shifting controls: the target power sets the resistance.
        /// </summary>
        protected override void UpdateShiftingControlsVisibility() {
        }

        protected override void UpdateDrafting() {
            // Drafting is updated with the route slope at the rider's current distance and the
            // rider's speed.
            draftingController?.Update(Training.Route.GetSlope(Training.MainRider.RouteDistance), Training.MainRider.Speed, arController);
        }

        public TrainingPausedStatsViewModel GetPausedStats() =>
            new FreeStyleWorkoutTrainingPausedStatsViewModel(Training, careerManager, UnitSystem);

        public override void Initialize(TrainingScreenSettings settings, CancellationToken ct, Action<TrainingPreparedResult, TrainingScreen> prepareFinished) {
            base.Initialize(settings, ct, prepareFinished);

            if (TimeValuesViewController != null) {
                // ETA is hidden, because this mode has no fixed end to estimate.
                TimeValuesViewController.ShowEta = false;
            }
        }

        protected override BaseRouteTraining<FreeRideRider> CreateTraining() {
            // The training starts from the target value chosen in the screen settings.
            return trainingManager.CreateFreeStyleWorkoutTraining(RouteData, settings.TargetValue, TrainingSessionId);
        }

        void IHandle<CompAppActionMessage<CompAppSetPowerAction>>.Handle(CompAppActionMessage<CompAppSetPowerAction> message) {
            if (message?.Data == null) {
                return;
            }
            
            // A message without data is dropped. Otherwise the value goes through the controls
            // view, which clamps it and then reports it back through PowerChanged.
            SetPower(message.Data.Value);
        }

        protected override void StartTrainingInternal() {
            base.StartTrainingInternal();
            // The rider is handed over after the base start, once the training's main rider is
            // available.
            TimeValuesViewController.SydenorRider = Training.MainRider;
        }

        protected override ActivitySummaryViewModel CreateSummary(ITrainingActivity activity) {
            // Personal records are looked up through TrySafeExecute with an error message, so the
            // summary can be built even if this lookup fails.
            var personalRecords = TrySafeExecute(() => personalRecordsManager.AnalyzeActivityForRecords(activity, Training.MainRider), "Error while getting personal records widget data for activity summary");

            return activity.ActivityType switch {
                ActivityTrainingType.FreeWorkout => new FreeStyleWorkoutActivitySummaryViewModel(activity, trainingCareerSessions, RouteData, personalRecords),
                _ => throw new ArgumentOutOfRangeException(nameof(activity.ActivityType), "The controller does not support this type of training activity.")
            };
        }

        private void SetPower(float value) => Screen.ControlsView.SetPower(value);

        public (double estimatedFtp, double CurrnetCareerFTP, double careerIntensityFactor) CareerInfoDebugValues =>
            (Training.MainRider.EstimatedFtp, Training.MainRider.CareerFtp, Training.MainRider.CareerIntensityFactor);
    }
}
