/*
 * Shared state and result handling for FTP test controllers. A subclass decides in UpdateTest when
 * the state moves from NotStarted to Running to Finished, calling OnTestStart and OnTestFinish,
 * and supplies CalculateResult. The result is calculated on the first read of FtpResult after the
 * state is Finished, then cached and copied onto the training. The hosting screen sees info view
 * changes only through the two action properties. UpdateInfoView expects TestInfoViewUpdateAction
 * to be assigned before the test starts.
 */
using System;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Workout.FtpTest;
using Sydenor.Backend.Workout;

namespace Sydenor.UI.Workout.Training.FtpTest
{
    /// <summary>
    /// Base workout FTP test controller implementation.
    /// </summary>
    public abstract class BaseWorkoutFtpTestController : IWorkoutFtpTestController
    {
        #region Private Fields

        /// <summary>
        /// Cached result. It stays null until FtpResult is first read in the Finished state; once
        /// set, even to a failed result, it is never recalculated.
        /// </summary>
        private WorkoutFtpTestResult ftpResult;

        #endregion
        
        #region Protected Fields

        /// <summary>
        /// Test type that subclasses stamp onto successful results.
        /// </summary>
        protected readonly WorkoutType testType;
        protected readonly WorkoutTraining training;

        #endregion
        
        #region Interface Properties

        /// <summary>
        /// Action to toggle test information view visibility.
        /// </summary>
        public Action<bool> TestInfoVisibilityAction { get; set; }
        
        /// <summary>
        /// Action to update test information view.
        /// </summary>
        public Action<FtpTestInfoViewContent> TestInfoViewUpdateAction { get; set; }

        #endregion
        
        #region Public Properties

        /// <inheritdoc />
        public WorkoutFtpTestResult FtpResult
        {
            // Reading this property is what triggers the calculation, so callers must set
            // CurrentState to Finished before reading it; until then it returns null. The result
            // is written to training.FtpTestResult once, at the moment it is cached.
            get
            {
                if (ftpResult == null && CurrentState == FtpTestState.Finished)
                {
                    ftpResult = CalculateResult();
                    training.FtpTestResult = ftpResult;
                }

                return ftpResult;
            }
        }

        /// <inheritdoc />
        public FtpTestState CurrentState { get; protected set; }

        /// <inheritdoc />
        public abstract bool SegmentControlButtonsEnabled { get; }

        /// <inheritdoc />
        public abstract bool CanPause { get; }

        /// <inheritdoc />
        public abstract bool ResistanceButtonsEnabled { get; }

        #endregion
        
        #region Constructor

        protected BaseWorkoutFtpTestController(WorkoutType type, WorkoutTraining workoutTraining)
        {
            testType = type;
            training =  workoutTraining ?? throw new System.ArgumentNullException(nameof(workoutTraining));
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public void Terminate()
        {
            // The state is set first because OnTestFinish reads FtpResult, which only calculates
            // in the Finished state.
            CurrentState = FtpTestState.Finished;
            OnTestFinish();
        }

        #endregion
        
        #region Protected Methods
        
        /// <summary>
        /// Overrides must call this base method to enter Running and show the Start view.
        /// </summary>
        protected virtual void OnTestStart()
        {
            CurrentState = FtpTestState.Running;
            UpdateInfoView(FtpTestInfoViewType.Start);
        }

        protected void OnTestFinish()
        {
            // A null or failed result shows nothing. For a success, the Cooldown view receives the
            // FTP; an Ftp of 238, for example, is passed as 238.0.
            if (FtpResult?.Success != true)
            {
                return;
            }
            
            UpdateInfoView(FtpTestInfoViewType.Cooldown, FtpResult.Ftp);
        }

        /// <summary>
        /// Hides the test information view.
        /// </summary>
        protected void HideInfoView()
        {
            TestInfoVisibilityAction?.Invoke(false);
        }
        
        /// <summary>
        /// Updates the test information view with the given type and value.
        /// </summary>
        protected void UpdateInfoView(FtpTestInfoViewType type, double val = 0)
        {
            TestInfoViewUpdateAction.Invoke(new FtpTestInfoViewContent
            {
                Type = type,
                Value = val
            });
        }
        
        #endregion
        
        #region Abstract Methods
        
        /// <summary>
        /// Calculates workout FTP test result on test end.
        /// </summary>
        protected abstract WorkoutFtpTestResult CalculateResult();

        /// <summary>
        /// Updates workout FTP test results.
        /// </summary>
        public abstract FtpTestState UpdateTest();
        
        #endregion
    }

    /// <summary>
    /// Payload handed to TestInfoViewUpdateAction. Type selects the view and Value carries its
    /// number, such as the FTP for Cooldown or the seconds left for Violation.
    /// </summary>
    public class FtpTestInfoViewContent
    {
        public FtpTestInfoViewType Type;
        public double Value;
        /// <summary>Seconds after which the info view hides itself; 0 keeps it shown.</summary>
        public double AutoHideTime;
    }
}
