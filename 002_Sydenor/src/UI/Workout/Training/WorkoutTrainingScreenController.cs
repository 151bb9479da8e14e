/*
 * Drives a workout ride screen on top of the shared route training controller. It builds the
 * workout training and wires up the effort controller, the optional FTP test controller and the
 * screen panels. It turns button, companion app and lifecycle events into effort, shifting, pause
 * and end actions. Each frame UpdateTraining advances the base training, then the FTP test, then
 * the segment progress animator. During a running FTP test, pausing and plain ending are blocked.
 * Finishing the test pauses through the base method and shows a dialog with the new FTP, which
 * either skips to the cooldown and resumes or ends the ride.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Menu.Model;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Training.Workout;
using Sydenor.Backend.Training.Workout.FtpTest;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Training;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Training.RideAlert;
using Sydenor.UI.Workout.Training.FtpTest;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    /// <summary>
    /// Workout training screen controller that handles workout training execution,
    /// workout segments, Erg mode, and FTP test functionality.
    /// </summary>
    public class WorkoutTrainingScreenController : BaseNewTrainingScreenController<WorkoutRider>
    {
        /// <summary>
        /// Cached in Awake and used to darken the background when no video plays.
        /// </summary>
        private Camera mainCamera;
        /// <summary>
        /// Null means the camera was never changed, so OnDestroy restores nothing.
        /// </summary>
        private CameraClearFlags? cameraClearFlagBackup;
        private Color? cameraBackgroundColorBackup;

        private WorkoutEffortController workoutEffortController;
        /// <summary>
        /// Null for ordinary workouts; IsFtpTest and every FTP branch depend on this being set.
        /// </summary>
        private IWorkoutFtpTestController ftpTestController;
        /// <summary>
        /// Kept so the cooldown button can check that a result dialog was built.
        /// </summary>
        private NewFtpDialog ftpTestDialog;

        /// <summary>
        /// Workout model used by this training.
        /// </summary>
        private WorkoutDetail WorkoutData => settings?.Workout;

        /// <summary>
        /// Gets whether the current workout is an FTP test.
        /// </summary>
        public bool IsFtpTest => ftpTestController != null;

        /// <summary>
        /// Gets the ride screen variant for this training type.
        /// </summary>
        public override RideScreenVariant RideScreenVariant => RideScreenVariant.Workout;

        /// <summary>
        /// Workout training for the current session (typed).
        /// </summary>
        public WorkoutTraining Training => base.training as WorkoutTraining;

        /// <summary>
        /// Workout training screen instance (typed).
        /// </summary>
        private Sydenor.UI.UIToolkit.Training.WorkoutTrainingScreen Screen => screen as Sydenor.UI.UIToolkit.Training.WorkoutTrainingScreen;

        #region Training Setup
        /// <summary>
        /// Initializes the training session with the specified settings.
        /// </summary>
        public override void Initialize(TrainingScreenSettings newSettings,
            System.Threading.CancellationToken ct,
            Action<TrainingPreparedResult, Sydenor.UI.UIToolkit.Training.TrainingScreen> prepareFinished)
        {
            // The session id is stored first; CreateTraining passes it to the training manager.
            TrainingSessionId = newSettings.SessionId;
            base.Initialize(newSettings,
                ct,
                prepareFinished);

            // Initialize workout-specific components
            workoutEffortController = new WorkoutEffortController(Training);
            // Each workout change pushes the training's new EffortMultiplicator to the progress
            // panel, if one has been handed in.
            workoutEffortController.OnWorkoutModified += _ => SegmentProgressViewAnimator?.UpdateCurrentMultiplicator((float)Training.EffortMultiplicator);
            playbackHelper = new TrainingPlaybackHelper(video, arController);
            
            // Initialize FTP test controller if needed
            InitWorkoutFtpTest();
            
            // The FTP controller is created before this call so the screen receives it; for
            // ordinary workouts the screen receives null.
            Screen.Init(
                newSettings,
                trainingCareerSessions,
                careerManager,
                workoutEffortController,
                reverseTrialController,
                ftpTestController,
                deviceSetManager,
                kudosManager,
                userSettingsManager
                );
        }

        /// <summary>
        /// Stores the main camera reference.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // The main camera is looked up once; InitVideo and OnDestroy both use this reference.
            mainCamera = Camera.main;
        }

        private void InitWorkoutFtpTest()
        {
            // Repeated calls keep the existing controller.
            if (ftpTestController != null)
            {
                return;
            }

            if (!settings.Workout.IsFtpTest)
            {
                return;
            }

            // Factory exceptions, such as a 20-minute test without a test segment, propagate out
            // of Initialize.
            ftpTestController = WorkoutFtpTestControllerFactory.Create(settings.Workout.WorkoutType, Training);
        }

        /// <summary>
        /// Create the workout training.
        /// </summary>
        protected override BaseRouteTraining<WorkoutRider> CreateTraining()
        {
            return trainingManager.CreateWorkoutTraining(WorkoutData, RouteData, trajectory, TrainingSessionId);
        }

        /// <summary>
        /// Initialize video for workout training.
        /// </summary>
        protected override void InitVideo()
        {
            base.InitVideo();
            
            // Handle video background for workout training
            if (!VideoAvailable)
            {
                // The original values are stored before the black solid background is applied, so
                // OnDestroy can put them back.
                cameraClearFlagBackup = mainCamera.clearFlags;
                cameraBackgroundColorBackup = mainCamera.backgroundColor;
                
                mainCamera.clearFlags = CameraClearFlags.SolidColor;
                mainCamera.backgroundColor = Color.black;
            }
        }
        #endregion

        #region Training Controls
        /// <summary>
        /// Skip the current workout segment and move to the next one.
        /// </summary>
        public void SkipInterval()
        {
            workoutEffortController.SkipSegment();
        }

        // Panels of the workout screen that draws with UI views (WorkoutTrainingScreen of this
        // namespace); it hands them in when it is built.
        public WorkoutSegmentProgressViewAnimator SegmentProgressViewAnimator { get; set; }
        public EffortViewController EffortViewController { get; set; }

        /// <summary>
        /// The resistance buttons share the increase and decrease handlers, so in SimControl mode
        /// they shift gears too.
        /// </summary>
        public void IncreaseResistance() => HandleIncrease();

        public void DecreaseResistance() => HandleDecrease();

        public void ResetResistance() => workoutEffortController.ResetResistance();

        /// <summary>
        /// Puts the chart marker at the rider's workout time and current power, in the workout's
        /// unit like the chart bars; nothing moves while there is no power value.
        /// </summary>
        public void LayoutPositionMarker()
        {
            // The view is looked up on the same GameObject; without it or without a rider, nothing
            // happens.
            var view = GetComponent<WorkoutTrainingScreen>();
            var rider = Training?.MainRider;
            if (view == null || rider == null) return;
            // Power is converted with the rider's weight and FTP so the marker matches the chart
            // bars; a NaN result means there is no current reading.
            var value = Training.Workout.WorkoutSegmentsType.ConvertWattsToWorkoutUnits(
                rider.GetCurrentValue(Backend.SydenorAttribute.Power), rider.Weight, rider.Ftp);
            if (!float.IsNaN(value)) view.UpdatePositionMarker(Training.WorkoutTime, value);
        }

        /// <summary>
        /// Handle decrease button click - decrease power or shift resistance down.
        /// </summary>
        public override void HandleDecrease()
        {
            // In SimControl mode the button shifts down instead of lowering the target; with no
            // shifting controller, the null chain makes the press do nothing.
            if (IsInSimControlMode)
            {
                deviceSetManager?.BikeDeviceSet?.ResistanceController?.ShiftingController?.ShiftDown();
                return;
            }
            
            workoutEffortController.DecreaseResistance();
        }

        /// <summary>
        /// Handle increase button click - increase power or shift resistance up.
        /// </summary>
        public override void HandleIncrease()
        {
            // Mirrors HandleDecrease, shifting up instead of down.
            if (IsInSimControlMode)
            {
                deviceSetManager?.BikeDeviceSet?.ResistanceController?.ShiftingController?.ShiftUp();
                return;
            }
            
            workoutEffortController.IncreaseResistance();
        }

        /// <summary>
        /// Toggle between play and pause states.
        /// Note: Not available for FTP tests.
        /// </summary>
        public void ToggleResumePlay()
        {
            // FTP tests ignore this toggle, whatever the test state.
            if (WorkoutData.IsFtpTest)
            {
                return;
            }
            
            if (training.IsPaused)
            {
                // Resuming goes through the screen's countdown rather than starting at once.
                screen.ResumeRideWithCountDown();
            }
            else
            {
                PauseTraining();
            }
        }

        /// <summary>
        /// Handle ERG mode button click.
        /// </summary>
        public void HandleErgClick()
        {
            if (WorkoutData.IsFtpTest)
            {
                return;
            }
            
            Screen.TriggerErgModeButtonClick();
        }

        /// <summary>
        /// Gets whether the SimControl mode is enabled. SimControl mode is either SIM mode for monitor or Slope workout segment.
        /// </summary>
        private bool IsInSimControlMode => 
            Training.CurrentInterval.PrimaryType == SegmentType.Slope
            || Training.CurrentInterval.IntervalType == IntervalType.FreeRide
            || WorkoutData.IsFtpTest
            || Training.ClassicWorkoutControlMode == ResistanceControlMode.SimMode;
        #endregion

        #region Training Flow Control
        /// <summary>
        /// Ends the workout training.
        /// </summary>
        public override void EndRide(bool forceEnd = false)
        {
            // Forced ends and rides still in the Prepared state close any open dialog and end
            // immediately.
            if (forceEnd || Training.State == TrainingState.Prepared)
            {
                screen.HideCurrentDialog();
                base.EndRide(forceEnd);
            }
            else
            {
                // While an FTP test is running, ending finishes the test instead so the rider sees
                // the result. The dialog's buttons, or a failed result, later call EndRide(true).
                if (IsFtpTest && !ftpTestController.CanPause)
                {
                    // Terminate sets Finished first, so FinishFtpTest can read a calculated
                    // result.
                    ftpTestController.Terminate();
                    FinishFtpTest();
                }
                else
                {
                    base.EndRide(forceEnd);
                }
            }
        }

        /// <summary>
        /// Gets the paused training statistics view model.
        /// </summary>
        public WorkoutTrainingPausedStatsViewModel GetPausedStats()
        {
            return new WorkoutTrainingPausedStatsViewModel(
                Training,
                careerManager,
                weeklyGoalManager,
                UnitSystem
            );
        }

        /// <summary>
        /// Handles action messages sent from the companion mobile app.
        /// </summary>
        protected override bool HandleCompAppActionMessage(CompAppActionMessage message)
        {
            // The base handles shared actions first. Only SkipInterval is added here, and any
            // other action reports false.
            if (base.HandleCompAppActionMessage(message))
            {
                return true;
            }

            bool success = true;

            switch (message.Action)
            {
                case CompAppIncomingActionType.SkipInterval:
                    SkipInterval();
                    break;
                default:
                    success = false;
                    break;
            }
            
            return success;
        }

        public void SwitchControlMode()
        {
            // Toggles between the two modes; any mode other than VirtualGearsMode, for example
            // SimMode, switches to VirtualGearsMode.
            var targetMode = Training.ClassicWorkoutControlMode == ResistanceControlMode.VirtualGearsMode 
                ? ResistanceControlMode.SimMode 
                : ResistanceControlMode.VirtualGearsMode;

            // The app state provider gets the new mode before the local value changes. Shifting
            // visibility is refreshed afterwards because IsInSimControlMode reads the new mode.
            signalRAppStateProvider.SwitchWorkoutControlMode(targetMode);
            Training.ClassicWorkoutControlMode = targetMode;
            
            UpdateShiftingControlsVisibility();
        }

        #endregion

        #region Pause & Resume Training
        /// <summary>
        /// Handles pause for Workout-specific FTP test logic.
        /// </summary>
        protected override void DoPauseTraining()
        {
            // Manual pauses are dropped while a running test forbids them. FinishFtpTest calls
            // base.DoPauseTraining directly to get past this check.
            if (IsFtpTest && !ftpTestController.CanPause)
            {
                return;
            }
            
            base.DoPauseTraining();
            screen.PauseRide();
        }

        /// <summary>
        /// Handles auto pause for Workout-specific FTP test logic.
        /// </summary>
        protected override void CheckAndPerformAutoPause()
        {
            // Auto pause is suppressed by the same rule as manual pause.
            if (IsFtpTest && !ftpTestController.CanPause)
            {
                return;
            }
            
            base.CheckAndPerformAutoPause();
        }

        /// <summary>
        /// Updates the training progress.
        /// </summary>
        protected override void UpdateTraining()
        {
            // The FTP test is evaluated after this frame's base update, and the progress panel is
            // moved last, to Training.WorkoutTime.
            base.UpdateTraining();
            UpdateFtpTest();
            SegmentProgressViewAnimator?.UpdateAnimator(Training.WorkoutTime);
        }

        #endregion

        #region Lifecycle Methods
        /// <summary>
        /// Starts the training and subscribes to its completion.
        /// </summary>
        protected override void StartTrainingInternal()
        {
            base.StartTrainingInternal();
            // Pauses are blocked until Training.Time passes its current value plus 5; the cooldown
            // resume sets the same window again.
            DoNotPauseUntilTrainingTime = Training.Time + 5;
            // Both panels are optional and are only fed the rider and the workout intervals if
            // they were handed in.
            if (EffortViewController != null) EffortViewController.SydenorRider = Training.MainRider;
            SegmentProgressViewAnimator?.PrepareIntervals(Training.WorkoutTime, Training.Workout, Training.MainRider.Weight, Training.MainRider.Ftp);
            // This subscription is removed in DoFinishTraining.
            Training.TrainingCompleted += TrainingCompleted;
        }

        /// <summary>
        /// Handles training completion.
        /// </summary>
        protected override void DoFinishTraining()
        {
            base.DoFinishTraining();
            Training.TrainingCompleted -= TrainingCompleted;
        }

        /// <summary>
        /// Creates activity summary for workout training.
        /// </summary>
        protected override ActivitySummaryViewModel CreateSummary(ITrainingActivity activity)
        {
            // Exhibition mode skips personal records and passes null. Otherwise the analysis runs
            // through TrySafeExecute together with a log message.
            List<PersonalRecordItem> personalRecords = !appSettingsManager.Load().ExhibitionMode
                ? TrySafeExecute(() => personalRecordsManager.AnalyzeActivityForRecords(activity, Training.MainRider), "Error while getting personal records widget data for activity summary")
                : null;

            // Only Workout and WorkoutErg activities have a summary here; other types throw.
            switch (activity.ActivityType)
            {
                case ActivityTrainingType.WorkoutErg:
                case ActivityTrainingType.Workout:
                    return new WorkoutActivitySummaryViewModel(
                        activity,
                        trainingCareerSessions,
                        RouteData,
                        WorkoutData,
                        personalRecords,
                        workoutEffortController.EffortData);
                default:
                    throw new ArgumentOutOfRangeException(
                        nameof(activity.ActivityType),
                        $"The controller does not support this type of training activity [Type: {activity.ActivityType}]");
            }
        }
        #endregion

        #region Shifting Controls
        /// <summary>
        /// Updates the visibility and state of shifting controls based on device capabilities.
        /// </summary>
        protected override void UpdateShiftingControlsVisibility()
        {
            // Screen is null when the base screen is missing or is not a workout screen, and then
            // nothing is updated.
            if (Screen == null) return;
            
            var bikeDeviceSet = deviceSetManager?.BikeDeviceSet;
            // The virtual shifting controller is brought up to date before the buttons are shown
            // or hidden.
            CheckAndUpdateVirtualShiftingControllerIfNeeded(bikeDeviceSet);
                        
            Screen.ShowShiftingControls(AreShiftingButtonsEnabled(bikeDeviceSet));
        }
        #endregion

        #region Drafting
        /// <summary>
        /// Updates drafting calculations.
        /// </summary>
        protected override void UpdateDrafting()
        {
            // The slope is sampled at the rider's current route distance.
            draftingController?.Update(
                Training.Route.GetSlope(Training.MainRider.RouteDistance), 
                Training.MainRider.Speed, 
                arController
            );
        }
        #endregion

        protected override bool AreShiftingButtonsEnabled(BikeDeviceSet deviceSet)
        {
            // Shifting buttons are only enabled in SimControl mode, that is, in slope or free ride
            // segments, in FTP tests or in SimMode. Even then the base check must also allow them.
            if (Training == null || !IsInSimControlMode)
            {
                return false;
            }

            return base.AreShiftingButtonsEnabled(deviceSet);
        }

        #region FTP Test Specific Methods
        /// <summary>
        /// Updates the FTP test progress and state.
        /// </summary>
        private void UpdateFtpTest()
        {
            if (!IsFtpTest)
            {
                return;
            }

            // Once the test is Finished, UpdateTest is no longer called, so FinishFtpTest runs
            // only once through this path.
            if (ftpTestController.CurrentState == FtpTestState.Finished)
            {
                return;
            }

            var ftpTestState = ftpTestController.UpdateTest();
            if (ftpTestState == FtpTestState.Finished)
            {
                FinishFtpTest();
            }
        }

        /// <summary>
        /// Finishes the FTP test and shows the result dialog.
        /// </summary>
        private void FinishFtpTest()
        {
            if (!IsFtpTest)
            {
                return;
            }
            
            // The test info view is hidden while the result is shown and is shown again if the
            // cooldown starts.
            ftpTestController.TestInfoVisibilityAction?.Invoke(false);

            // Calling the base pause skips both the override's CanPause check and its
            // screen.PauseRide call.
            base.DoPauseTraining();
            
            // This first read triggers the result calculation. A failed result, such as one with
            // no recorded power, ends the ride without a dialog.
            var ftpTestResult = ftpTestController.FtpResult;
            if (!ftpTestResult.Success)
            {
                EndRide(true);
                return;
            }

            var newFtpEstimation = ftpTestResult.Ftp;
            var oldFtpValue = Training.MainRider.Ftp;
            
            // The old FTP is truncated to an int for display. The cooldown button carries a
            // Timeout of 30, and the other button ends the ride.
            ftpTestDialog = new NewFtpDialog(
                newFtpEstimation, 
                (int)oldFtpValue,
                false,
                true,
                I18n.Get("FtpTestFinishedDialogTitle"),
                I18n.Get("FtpTestFinishedDialogText"),
                new NewFtpDialog.NewFtpDialogButtonSetting
                {
                    Text = I18n.Get("FtpTestFinishedDialogStartCooldown"),
                    Action = RunCooldownOnFtpTestFinish,
                    Timeout = 30
                },
                new NewFtpDialog.NewFtpDialogButtonSetting
                {
                    Text = I18n.Get("FtpTestFinishedDialogButton"),
                    Action = () => { EndRide(true); }
                }
            );

            // Any NewFtpDialog already on screen is replaced, and an error is logged only once per
            // app run.
            if (screen.CurrentDialog is NewFtpDialog)
            {
                UitkScreenController.Log.OncePerApp("NewFtpDialogReplacement")?.Error("NewFtpDialog is getting hidden by another NewFtpDialog");
                screen.HideCurrentDialog();
            }  
            
            Screen.ShowDialog(ftpTestDialog, false);

            // The last test date is saved locally before the rider picks either button.
            userSettingsManager.SaveLocalSettings(d =>
            {
                d.LastFtpTestDate = DateTime.Now;
            });
        }

        private void RunCooldownOnFtpTestFinish()
        {
            // Does nothing unless a result dialog was created.
            if (ftpTestDialog == null)
            {
                return;
            }

            // Jumps to the last segment, sets the same no-pause window as at the start, resumes
            // the ride and brings back the test info view.
            SkipToLastInterval();
            DoNotPauseUntilTrainingTime = Training.Time + 5;
            ResumeTraining();
            ftpTestController.TestInfoVisibilityAction?.Invoke(true);
        }

        /// <summary>
        /// Skips the training to the last workout segment.
        /// </summary>
        private void SkipToLastInterval()
        {
            workoutEffortController.SkipToLastSegment();
        }
        
        #endregion
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Camera values are only restored if InitVideo replaced them.
            if (cameraClearFlagBackup != null)
            {
                mainCamera.clearFlags = cameraClearFlagBackup.Value;
            }
            if (cameraBackgroundColorBackup != null)
            {
                mainCamera.backgroundColor = cameraBackgroundColorBackup.Value;
            }
        }
        #region Event Handlers
        /// <summary>
        /// Handles training completion event.
        /// </summary>
        private void TrainingCompleted(object sender, EventArgs e)
        {
            // The training is finished before the popup is shown; the popup's callback is Close.
            FinishTraining();
            screen.ShowFinishedPopUp(Close);
        }
        #endregion

        #region Ride alert
        public override void ShowRideAlert(RideAlertData data)
        {
            Screen.ShowRideAlert(data);
        }

        #endregion

        /// <summary>
        /// Exposes the rider's estimated FTP, career FTP and career intensity factor as one tuple.
        /// </summary>
        public (double estimatedFtp, double CurrnetCareerFTP, double careerIntensityFactor) CareerInfoDebugValues =>
            (Training.MainRider.EstimatedFtp, Training.MainRider.CareerFtp, Training.MainRider.CareerIntensityFactor);
    }
}
