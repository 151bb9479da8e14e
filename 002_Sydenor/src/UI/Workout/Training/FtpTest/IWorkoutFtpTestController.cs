/*
 * UpdateTest returns an FtpTestState. Settable Actions receive an info visibility bool and
 * FtpTestInfoViewContent. Read-only flags cover pausing and which buttons are enabled, and
 * Terminate takes no arguments.
 */
using System;
using Sydenor.Backend.Training.Workout.FtpTest;

namespace Sydenor.UI.Workout.Training.FtpTest
{
    public interface IWorkoutFtpTestController
    {
        Action<bool> TestInfoVisibilityAction { get; set; }
        Action<FtpTestInfoViewContent> TestInfoViewUpdateAction { get; set; }

        WorkoutFtpTestResult FtpResult { get; }
        FtpTestState CurrentState { get; }
        
        bool SegmentControlButtonsEnabled { get; }
        bool CanPause { get; }
        bool ResistanceButtonsEnabled { get; }
        
        FtpTestState UpdateTest();
        void Terminate();
    }
}
