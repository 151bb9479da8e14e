/*
 * Drives the ride screen for a control workout, in which the rider either holds a target power or
 * rides a simulated slope. CreateTraining chooses a power or slope training from the settings'
 * activity type, and each handler then checks the runtime training type to pick the mode. In power
 * mode, increase and decrease step the power by 5 within 0–2000; in slope mode they shift gears
 * when a shifting controller exists, and otherwise step the slope target by 0.001 within -0.01 to
 * 0.2. When no video is available, the main camera is switched to solid black, and its earlier
 * settings are restored in OnDestroy. Paused stats and the activity summary are built for both
 * workout types, and any other type throws ArgumentOutOfRangeException.
 */
using System;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.FreeRide;
using Sydenor.Backend.Training.Menu.Model;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Training.Workout.ControlWorkout;
using Sydenor.UI.Training;
using Sydenor.UI.UIToolkit.Training;
using Sydenor.UI.UIToolkit.Training.RideAlert;
using UnityEngine;
using UnityEngine.InputSystem;
using Sydenor.Backend.Training.Settings;

namespace Sydenor.UI.Workout.Training.ControlWorkout
{
    public class ControlWorkoutTrainingScreenController : BaseNewTrainingScreenController<FreeRideRider>
    {
        private Camera mainCamera;
        /// <summary>
        /// Nullable so that OnDestroy restores only the values InitVideo actually saved and
        /// changed.
        /// </summary>
        private CameraClearFlags? cameraClearFlagBackup;
        private Color? cameraBackgroundColorBackup;

        /// <summary>
        /// An as-cast, so it is null when the running training is not a FreeRideTraining.
        /// </summary>
        public FreeRideTraining Training => training as FreeRideTraining;
        private SlopeControlWorkoutTraining SlopeTraining => training as SlopeControlWorkoutTraining;


        private ControlWorkoutTrainingScreen Screen => screen as ControlWorkoutTrainingScreen;

        /// <summary>
        /// False for a power control training, and also when Training is null.
        /// </summary>
        private bool IsInSimControlMode => Training is SlopeControlWorkoutTraining;

        public override RideScreenVariant RideScreenVariant => RideScreenVariant.Workout;

        public override void HandleDecrease()
        {
            if (IsInSimControlMode)
            {
                // When a shifting controller is present, the buttons change gear and the slope
                // target is left as it is.
                if (deviceSetManager?.BikeDeviceSet?.ResistanceController?.ShiftingController != null)
                {
                    deviceSetManager?.BikeDeviceSet?.ResistanceController?.ShiftingController?.ShiftDown();
                }
                else
                {
                    // Steps the slope target by 0.001 and clamps it; from -0.0095 the result would
                    // be -0.0105, which clamps to -0.01.
                    SlopeTraining.TargetValue = Math.Clamp(SlopeTraining.TargetValue - 0.001f, -0.01f, 0.2f);
                }
            }
            else
            {
                // Steps the power by 5 within 0 to 2000; from 3 the result would be -2, which
                // clamps to 0.
                Training.TargetPower = Math.Clamp(Training.TargetPower - 5d, 0, 2000);
            }
        }

        public override void HandleIncrease()
        {
            if (IsInSimControlMode)
            {
                if (deviceSetManager?.BikeDeviceSet?.ResistanceController?.ShiftingController != null)
                {
                    deviceSetManager?.BikeDeviceSet?.ResistanceController?.ShiftingController?.ShiftUp();
                }
                else
                {
                    SlopeTraining.TargetValue = Math.Clamp(SlopeTraining.TargetValue + 0.001f, -0.01f, 0.2f);
                }
            }
            else
            {
                Training.TargetPower = Math.Clamp(Training.TargetPower + 5d, 0, 2000);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Cached here so OnDestroy restores the same camera that InitVideo changed.
            mainCamera = Camera.main;
        }


        protected override void InitMovingChecker()
        {
            // Slope workouts pass 60 seconds as the first PedalingChecker interval and other
            // workouts pass 2 seconds; both report changes through OnMovingChanged.
            if (settings.ActivityTrainingType == Backend.Activity.Model.ActivityTrainingType.SlopeControlWorkout)
            {
                movingChecker = new PedalingChecker(deviceSetManager, TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(2))
                {
                    ActivityChangedAction = OnMovingChanged
                };
            }
            else
            {
                movingChecker = new PedalingChecker(deviceSetManager, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2))
                {
                    ActivityChangedAction = OnMovingChanged
                };
            }
        }

        protected override void UpdateShiftingControlsVisibility()
        {
            if (Screen == null)
            {
                return;
            }

            // The virtual shifting controller is checked before visibility is set, so the buttons
            // reflect the current device set.
            CheckAndUpdateVirtualShiftingControllerIfNeeded(deviceSetManager?.BikeDeviceSet);

            Screen.ShowShiftingControls(AreShiftingButtonsEnabled(deviceSetManager?.BikeDeviceSet));
        }
        
        protected override void UpdateDrafting()
        {
            // Gives the drafting controller the route slope at the rider's current distance
            // together with the rider's speed.
            draftingController?.Update(Training.Route.GetSlope(Training.MainRider.RouteDistance), Training.MainRider.Speed, arController);
        }

        protected override bool AreShiftingButtonsEnabled(Backend.DeviceSet.BikeDeviceSet deviceSet)
        {
            // Shifting buttons are never shown in power mode, whatever devices are connected.
            if (!IsInSimControlMode)
            {
                return false;
            }

            return base.AreShiftingButtonsEnabled(deviceSet);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Each camera setting is restored only if InitVideo saved a backup of it.
            if (cameraClearFlagBackup != null)
            {
                mainCamera.clearFlags = cameraClearFlagBackup.Value;
            }

            if (cameraBackgroundColorBackup != null)
            {
                mainCamera.backgroundColor = cameraBackgroundColorBackup.Value;
            }
        }

        public override void ShowRideAlert(RideAlertData data)
        {
            Screen.ShowRideAlert(data);
        }
        
        public TrainingPausedStatsViewModel GetPausedStats()
        {
            // Matches on the runtime training type; a null Training falls through to the default
            // arm and throws.
            return Training switch
            {
                PowerControlWorkoutTraining t => new PowerControlWorkoutTrainingPausedStatsViewModel(t, careerManager, weeklyGoalManager, UnitSystem),
                SlopeControlWorkoutTraining t => new SlopeControlWorkoutTrainingPausedStatsViewModel(t, careerManager, weeklyGoalManager, UnitSystem),
                _ => throw new ArgumentOutOfRangeException(nameof(Training), $"The controller does not support this type of training [Type: {Training?.GetType()}]")
            };
        }

        public override void Initialize(TrainingScreenSettings screenSettings, System.Threading.CancellationToken ct, Action<TrainingPreparedResult, TrainingScreen> prepareFinished)
        {
            base.Initialize(screenSettings, ct, prepareFinished);
            // Gives the screen the controller's managers and session objects once base
            // initialization has run.
            Screen.Init(screenSettings, trainingCareerSessions, careerManager, reverseTrialController, deviceSetManager, customizationManager, kudosManager, userSettingsManager);
        }

        protected override void InitVideo()
        {
            base.InitVideo();

            // Without video, the camera clears to solid black; the old clear flags and colour are
            // saved for OnDestroy.
            if (!VideoAvailable)
            {
                cameraClearFlagBackup = mainCamera.clearFlags;
                cameraBackgroundColorBackup = mainCamera.backgroundColor;

                mainCamera.clearFlags = CameraClearFlags.SolidColor;
                mainCamera.backgroundColor = Color.black;
            }
        }

        protected override void DoPauseTraining()
        {
            base.DoPauseTraining();
            // The base pause runs first, then the screen's own pause.
            screen.PauseRide();
        }
        
        protected override BaseRouteTraining<FreeRideRider> CreateTraining()
        {
            // The settings' TargetValue is cast to float and used as a power or a slope target,
            // depending on the training that is created.
            return settings.ActivityTrainingType switch
            {
                Backend.Activity.Model.ActivityTrainingType.PowerControlWorkout => trainingManager.CreatePowerControlWorkoutTraining(RouteData, trajectory, (float)settings.TargetValue, TrainingSessionId),
                Backend.Activity.Model.ActivityTrainingType.SlopeControlWorkout => trainingManager.CreateSlopeControlWorkoutTraining(RouteData, trajectory, (float)settings.TargetValue, TrainingSessionId),
                _ => throw new ArgumentOutOfRangeException(nameof(settings.ActivityTrainingType), $"The controller does not support this type of training activity [Type: {settings.ActivityTrainingType}]"),
            };
        }
        
        protected override ActivitySummaryViewModel CreateSummary(Backend.Activity.Model.ITrainingActivity activity)
        {
            // The records analysis runs through TrySafeExecute with a message that describes the
            // failure.
            var personalRecords = TrySafeExecute(
                () => personalRecordsManager.AnalyzeActivityForRecords(activity, Training.MainRider),
                "Error while getting personal records widget data for activity summary"
            );

            // Both control workout types share the same summary view model.
            return activity.ActivityType switch
            {
                Backend.Activity.Model.ActivityTrainingType.PowerControlWorkout => new ControlWorkoutActivitySummaryViewModel(activity, trainingCareerSessions, RouteData, personalRecords),
                Backend.Activity.Model.ActivityTrainingType.SlopeControlWorkout => new ControlWorkoutActivitySummaryViewModel(activity, trainingCareerSessions, RouteData, personalRecords),
                _ => throw new ArgumentOutOfRangeException(nameof(activity.ActivityType), $"The controller does not support this type of training activity [Type: {activity.ActivityType}]"),
            };
        }

        /// <summary>
        /// Debug tuple of the main rider's estimated FTP, career FTP and career intensity factor.
        /// </summary>
        public (double estimatedFtp, double CurrnetCareerFTP, double careerIntensityFactor) CareerInfoDebugValues =>
            (Training.MainRider.EstimatedFtp, Training.MainRider.CareerFtp, Training.MainRider.CareerIntensityFactor);
    }
}
