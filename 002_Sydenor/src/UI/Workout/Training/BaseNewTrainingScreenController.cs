/*
 * Runs a workout training on a route. InitTraining has the subclass create the training and
 * registers all its riders with the update resolver. DoStartTraining either counts down or starts
 * at once, and StartTrainingInternal starts the training once it is prepared, handing the main
 * rider to the value panels and the screen. needsStartTraining is the shared flag: a start
 * requested before preparation is finished later by UpdateTraining. Each frame Update ends the
 * ride after long inactivity, or else steps the training, the resolver and auto-pause. Companion
 * app pause, resume and stop messages map onto the same methods.
 */
using System;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Training.Settings;
using Sydenor.UI.Training;
using Sydenor.UI.UIToolkit.Training;

namespace Sydenor.UI.Workout.Training
{
    /// <summary>
    /// Ride screen controller for the workout trainings on a route: the subclass creates the
    /// training; this class counts down to the start, drives the training each frame, pauses it
    /// when the rider stops (not before DoNotPauseUntilTrainingTime) and handles the companion
    /// app's pause, resume and stop.
    /// </summary>
    public abstract class BaseNewTrainingScreenController<TMainRider> : BaseRouteTrainingScreenController,
        IHandle<CompAppActionMessage>
        where TMainRider : BaseRouteRider
    {
        /// <summary>
        /// Length in seconds of both the start countdown and the resume countdown.
        /// </summary>
        private const int CountDownTimeSeconds = 3;

        protected DeviceSetManager deviceSetManager;
        /// <summary>
        /// Set when a start is requested before the training is prepared. Cleared once a start is
        /// attempted on a prepared training.
        /// </summary>
        private bool needsStartTraining;

        protected Guid TrainingSessionId { get; set; }

        /// <summary>Training time (s) before which auto-pause does nothing.</summary>
        protected double DoNotPauseUntilTrainingTime { get; set; }

        /// <summary>
        /// Null when the training is not a BaseRouteTraining of TMainRider.
        /// </summary>
        private BaseRouteTraining<TMainRider> RouteTraining => training as BaseRouteTraining<TMainRider>;

        // Value panels of the workout screen, handed in when it is built; they show the main rider.
        public MainTrainingValuesViewController MainValuesViewController { get; set; }
        public PerformanceValuesViewController PerformanceValuesViewController { get; set; }
        public TimeValuesViewController TimeValuesViewController { get; set; }

        protected abstract BaseRouteTraining<TMainRider> CreateTraining();

        protected override void Awake()
        {
            base.Awake();
            deviceSetManager = IoC.Get<DeviceSetManager>();
        }

        public override void Initialize(TrainingScreenSettings settingsToSet, CancellationToken ct,
            Action<TrainingPreparedResult, TrainingScreen> prepareFinished)
        {
            // Set before the base initialization, so the id is already in place while it runs.
            TrainingSessionId = settingsToSet.SessionId;
            base.Initialize(settingsToSet, ct, prepareFinished);
            // `??=` keeps a playback helper that already exists.
            playbackHelper ??= new TrainingPlaybackHelper(video, arController);
        }

        protected override void InitTraining()
        {
            training = CreateTraining();
            // Every rider is registered with the resolver, which UpdateTraining then updates each
            // frame.
            foreach (var rider in RouteTraining.AllRiders)
            {
                updateResolver.AddRider(rider);
            }
        }

        protected override void InitMovingChecker()
        {
            // The checker watches the main rider with a two-second time span and reports changes
            // to OnMovingChanged.
            movingChecker = new MovingChecker(RouteTraining.MainRider, deviceSetManager, TimeSpan.FromSeconds(2))
            {
                ActivityChangedAction = OnMovingChanged
            };
        }

        /// <summary>
        /// Left empty, so these trainings set up no test riders.
        /// </summary>
        protected override void InitTestRidersController()
        {
        }

        protected override void InitVideo()
        {
            base.InitVideo();
            if (video != null)
            {
                // Null-conditional, because RouteTraining is null for any other training type.
                video.Rider = RouteTraining?.MainRider;
            }
        }

        protected override void OnMovingChanged(bool isMoving)
        {
            // Resumes only when the training is paused, the rider moves again and autoResume is
            // on.
            if (training != null && training.IsPaused && isMoving && autoResume)
            {
                ResumeTraining();
            }

            if (isMoving)
            {
                // Moving clears the auto-paused state even when no resume happened.
                autoPaused = false;
            }
        }

        protected override void DoStartTraining()
        {
            base.DoStartTraining();
            // Without a countdown the training starts at once; otherwise HandleCountdownUpdate
            // starts it when the time reaches 0.
            if (settings.CanCountdown())
            {
                screen.StartCountDown(training, CountDownTimeSeconds, HandleCountdownUpdate);
            }
            else
            {
                StartTrainingInternal();
            }
        }

        /// <summary>
        /// Counts down again and then resumes the paused training.
        /// </summary>
        public void StartCountdown() => screen.StartCountDown(training, CountDownTimeSeconds, time =>
        {
            // Reaching 0 resumes instead of starting, because this countdown follows a pause.
            if (time <= 0)
            {
                ResumeTraining();
            }
            // The callback returns whether the screen is on top.
            return screen.IsOnTop;
        });

        public void SetSignalRTrainingState(TrainingState state) => signalRAppStateProvider?.SetTrainingSessionTrainingState(state);

        private bool HandleCountdownUpdate(float time)
        {
            if (time <= 0)
            {
                StartTrainingInternal();
            }
            return screen.IsOnTop;
        }

        /// <summary>
        /// A training that is not prepared yet is started by UpdateTraining once it is.
        /// </summary>
        protected virtual void StartTrainingInternal()
        {
            // Deferred: UpdateTraining calls back here on the first frame that the training is
            // prepared.
            if (!training.IsPrepared)
            {
                needsStartTraining = true;
                return;
            }
            needsStartTraining = false;

            // If Start fails, nothing else is set up and the flag stays cleared, so it is not
            // retried.
            if (!training.Start())
            {
                return;
            }

            // Monitoring starts only once; a restart leaves a running monitor alone.
            if (backupController != null && !backupController.IsMonitoring)
            {
                backupController.StartMonitoring(training);
            }

            AddCareerSession(training);
            playbackHelper?.Resume();
            // Each panel that was handed in shows the main rider from now on.
            if (MainValuesViewController != null) MainValuesViewController.SydenorRider = RouteTraining.MainRider;
            if (PerformanceValuesViewController != null) PerformanceValuesViewController.SydenorRider = RouteTraining.MainRider;
            if (TimeValuesViewController != null) TimeValuesViewController.SydenorRider = RouteTraining.MainRider;
            screen.SetNewTraining(RouteTraining);
        }

        /// <summary>
        /// The menu's end button is the rider's confirmation, so the ride ends at once.
        /// </summary>
        public virtual void EndRide(bool forceEnd = false)
        {
            // The training is finished before the screen closes.
            FinishTraining();
            Close();
        }

        protected override void Update()
        {
            base.Update();
            if (training == null)
            {
                return;
            }

            // A rider inactive for long ends the ride just as EndRide does.
            if (movingChecker != null && movingChecker.IsLongInactive)
            {
                FinishTraining();
                Close();
                return;
            }

            UpdateTraining();
        }

        protected virtual void UpdateTraining()
        {
            // Completes a start that was requested before preparation finished.
            if (training.IsPrepared && needsStartTraining)
            {
                StartTrainingInternal();
            }

            RouteTraining.Update();
            // The AR riders' keys are passed when an AR controller is present; the Unity bool test
            // gives null when it is missing or destroyed.
            updateResolver.Update(RouteTraining.MainRider.Id, -1, false, arController ? arController.ArRiders.Keys : null);
            CheckAndPerformAutoPause();
        }

        protected override void CheckAndPerformAutoPause()
        {
            // With a limit of 60 and a training time of 45 s nothing happens; from 60 s on the
            // base check runs.
            if (training.Time < DoNotPauseUntilTrainingTime)
            {
                return;
            }
            base.CheckAndPerformAutoPause();
        }

        void IHandle<CompAppActionMessage>.Handle(CompAppActionMessage message)
        {
            // The handled result is discarded here; only overrides use it.
            HandleCompAppActionMessage(message);
        }

        /// <summary>
        /// Returns whether the action was handled, so overrides can add their own actions.
        /// </summary>
        protected virtual bool HandleCompAppActionMessage(CompAppActionMessage message)
        {
            switch (message.Action)
            {
                case CompAppIncomingActionType.Pause:
                    PauseTraining();
                    return true;
                case CompAppIncomingActionType.Resume:
                    ResumeTraining();
                    return true;
                case CompAppIncomingActionType.Stop:
                    // Stop ends the ride through EndRide with forceEnd set.
                    EndRide(true);
                    return true;
                default:
                    // Returns false so an override can handle the action itself.
                    return false;
            }
        }
    }
}
