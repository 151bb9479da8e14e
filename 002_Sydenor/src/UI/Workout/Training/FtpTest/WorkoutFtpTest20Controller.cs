/*
 * Runs a fixed-length FTP test. The test begins when the training enters a segment flagged as a
 * test segment and ends when the current interval is no longer one. The FTP is then derived from
 * the rider's best power over the test segment's duration. The workout must contain a test
 * segment; the constructor finds it once and reuses it for both the duration and the result index.
 * Pausing and segment controls are locked only while Running, but resistance buttons stay
 * available throughout.
 */
using System;
using System.Linq;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Workout.FtpTest;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.UI.Workout.Training.FtpTest
{
    public class WorkoutFtpTest20Controller : BaseWorkoutFtpTestController
    {
        #region Private Fields

        /// <summary>
        /// First test segment of the workout; its Duration sets the peak-power window.
        /// </summary>
        private readonly WorkoutSegment testInterval;

        #endregion
        #region Public Properties

        /// <inheritdoc />
        public override bool SegmentControlButtonsEnabled => CurrentState is not FtpTestState.Running;

        /// <inheritdoc />
        public override bool CanPause => CurrentState is not FtpTestState.Running;

        /// <inheritdoc />
        public override bool ResistanceButtonsEnabled => true;
        
        #endregion
        
        #region Constructor

        public WorkoutFtpTest20Controller(WorkoutTraining workoutTraining) : base(WorkoutType.FtpTest20Minutes, workoutTraining)
        {
            // The base constructor has already rejected a null training, so Workout can be read
            // here. A workout without a test segment cannot run this test.
            testInterval = workoutTraining.Workout.Intervals.FirstOrDefault(i => i.IsTestSegment);
            if (testInterval == null)
            {
                throw new InvalidOperationException("The workout does not contain a test interval!");
            }
        }

        #endregion
        #region Public Methods

        /// <inheritdoc />
        public override FtpTestState UpdateTest()
        {
            var currentSegment = training.CurrentInterval;
            // A null current interval counts as outside the test, so a Running test finishes if
            // the interval becomes null.
            var isTestSegment = currentSegment is { IsTestSegment: true };
            
            // Only these two transitions happen here. Every other combination of state and segment
            // leaves the state unchanged, and a Finished test never restarts.
            switch (CurrentState)
            {
                case FtpTestState.NotStarted when isTestSegment:
                    OnTestStart();
                    break;
                case FtpTestState.Running when !isTestSegment:
                    CurrentState = FtpTestState.Finished;
                    OnTestFinish();
                    break;
            }

            return CurrentState;
        }

        #endregion
        
        #region Protected Methods

        protected override WorkoutFtpTestResult CalculateResult()
        {
            float testLength = testInterval.Duration;
            
            // The window is the segment's Duration in seconds. A NaN peak means no usable power
            // was recorded, which gives a failed result.
            var peakPower = training.MainRider.GetPeakPower(TimeSpan.FromSeconds(testLength));
            if (double.IsNaN(peakPower))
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
                Ftp = (int)Math.Round(peakPower * 0.95),
                LastCompletedTestSegmentIndex = training.Workout.Intervals.IndexOf(testInterval)
            };
        }

        #endregion
    }
}
