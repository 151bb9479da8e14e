/*
 * Runs a ramp FTP test that ends either when the training leaves the test segments or when the
 * rider's power falls too far below the current step's target. While Running, UpdateTest first
 * allows a settling time after the start. It then compares the 5-second moving average power with
 * 80% of the current interval's PrimaryValue. Once power drops below, it starts a countdown that
 * the info view shows as a Violation. Recovering above the target clears the countdown, and
 * letting it expire ends the test. The FTP comes from the last test interval reached, read from
 * the training's previous interval.
 */
using System;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Workout.FtpTest;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using PeldaRia.Utils.Clocks;

namespace Sydenor.UI.Workout.Training.FtpTest
{
    public class WorkoutRampTestController : BaseWorkoutFtpTestController
    {
        #region Constants
        /// <summary>
        /// Used twice: as the settling time after the start and as the time allowed to recover from
        /// a drop.
        /// </summary>
        private const int PowerDropCorrectionPeriodSeconds = 5;
        private const float MinimalTargetPowerPercentage = 0.8f; // Soft-coded as per design.
        #endregion
        
        #region Private Fields
        /// <summary>
        /// Zero (the default) means no drop is being tracked; otherwise it holds the Clock time at
        /// which the average first fell below target.
        /// </summary>
        private TimeSpan powerDropDetectionTimestamp;
        /// <summary>
        /// Set in OnTestStart; anchors the settling period.
        /// </summary>
        private TimeSpan testStartedTimestamp;
        #endregion

        #region Public Properties

        /// <inheritdoc />
        public override bool SegmentControlButtonsEnabled => CurrentState is not FtpTestState.Running;

        /// <inheritdoc />
        public override bool CanPause => CurrentState is not FtpTestState.Running;

        /// <inheritdoc />
        public override bool ResistanceButtonsEnabled => CurrentState is not FtpTestState.Running;
        
        #endregion
        
        #region Constructor

        public WorkoutRampTestController(WorkoutTraining workoutTraining) : base(WorkoutType.RampTest, workoutTraining)
        {
        }

        #endregion
        #region Public Methods

        /// <inheritdoc />
        public override FtpTestState UpdateTest()
        {
            if (CurrentState is FtpTestState.NotStarted)
            {
                var currentSegment = training.CurrentInterval;
                if (currentSegment is { IsTestSegment: true })
                {
                    OnTestStart();
                    return CurrentState;
                }
            }
            
            // Every non-running state clears the drop timer, so an old timestamp cannot carry into
            // a later check.
            if (CurrentState is not FtpTestState.Running)
            {
                powerDropDetectionTimestamp = default;
                return CurrentState;
            }
            
            if (CurrentState is FtpTestState.Running)
            {
                var currentSegment = training.CurrentInterval;
                // Unlike the 20-minute test, a null interval does not end the test here; only a
                // non-test segment does.
                if (currentSegment is { IsTestSegment: false })
                {
                    CurrentState = FtpTestState.Finished;
                    OnTestFinish();
                    return CurrentState;
                }
            }

            // Power is not checked during the first 5 seconds; a test started at 60 s is first
            // checked at 65 s.
            if (Clock.Now - testStartedTimestamp < TimeSpan.FromSeconds(PowerDropCorrectionPeriodSeconds))
            {
                return CurrentState;
            }

            // A step with a PrimaryValue of 200 gives a threshold of 160, which the 5-second
            // average is compared against.
            var targetPower = training.CurrentInterval.PrimaryValue * MinimalTargetPowerPercentage;
            var targetedPower = training.MainRider.PowerBuffer.GetMovingAverage(Backend.Training.Sample.ValuesBufferStatsTimeSpan.TimeSpan5Seconds);
            
            // The first dip below the threshold only records the time; no view is shown yet.
            if (powerDropDetectionTimestamp == default)
            {
                if (targetedPower < targetPower)
                {
                    powerDropDetectionTimestamp = Clock.Now;
                }
                return CurrentState;
            }

            // Only a value strictly above the target clears the drop; a value exactly equal keeps
            // the countdown running.
            if (targetedPower > targetPower)
            {
                HideInfoView();
                powerDropDetectionTimestamp = default;
                return CurrentState;
            }

            // A drop recorded at 100 s, checked at 103.2 s, leaves 1.8 s, which the Violation view
            // shows; at 105 s or later the test finishes.
            var failTimeRemaining = TimeSpan.FromSeconds(PowerDropCorrectionPeriodSeconds) - (Clock.Now - powerDropDetectionTimestamp);
            if (failTimeRemaining <= TimeSpan.Zero)
            {
                CurrentState = FtpTestState.Finished;
                OnTestFinish();
                return CurrentState;
            }
            
            UpdateInfoView(FtpTestInfoViewType.Violation, failTimeRemaining.TotalSeconds);
            return CurrentState;
        }

        #endregion
        
        #region Protected Methods

        protected override WorkoutFtpTestResult CalculateResult()
        {
            // When the test ends by leaving the test segments, the previous interval is the last
            // test step reached. If the previous interval is not a test segment, the result is a
            // failure.
            var lastTestInterval = training.PreviousInterval;
            if (lastTestInterval is not { IsTestSegment: true })
            {
                return new WorkoutFtpTestResult
                {
                    Success = false
                };
            }
            
            return new WorkoutFtpTestResult
            {
                WorkoutType = testType,
                Success = true,
                Ftp = (int)Math.Round(lastTestInterval.PrimaryValue * 0.75),
                LastCompletedTestSegmentIndex = training.Workout.Intervals.IndexOf(lastTestInterval)
            };
        }

        protected override void OnTestStart()
        {
            base.OnTestStart();
            // The start time is taken after the base has entered Running.
            testStartedTimestamp = Clock.Now;
        }
        
        #endregion
    }
}
