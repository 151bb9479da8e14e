/*
 * Picks the FTP test controller for a workout type. The 20-minute test and the ramp test each get
 * their own controller bound to the given training. A plain workout is rejected as not being a
 * test, and any other value is reported as out of range. Errors from the controller constructors
 * pass through unchanged. Examples are the ArgumentNullException for a null training and the
 * 20-minute controller's InvalidOperationException when the workout has no test segment.
 */
using System;
using Sydenor.Backend.Training;
using Sydenor.Backend.Workout;

namespace Sydenor.UI.Workout.Training.FtpTest
{
    /// <summary>
    /// Factory class responsible for creating workout FTP test controllers.
    /// This factory centralizes the controller creation logic and provides
    /// a single point of control for FTP test controller instantiation.
    /// </summary>
    public static class WorkoutFtpTestControllerFactory
    {
        /// <summary>
        /// Creates workout FTP test controller for the specified test type.
        /// </summary>
        /// <param name="testType">Parameter that is used to decide what controller should be created for this test.</param>
        /// <param name="workoutTraining">Active workout training.</param>
        /// <returns>Instance of the workout FTP test controller.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when <paramref name="testType"/> is not yet handled.</exception>
        /// <exception cref="ArgumentException">Thrown when <paramref name="testType"/> is not a test type.</exception>
        public static IWorkoutFtpTestController Create(WorkoutType testType, WorkoutTraining workoutTraining)
        {
            switch (testType)
            {
                case WorkoutType.FtpTest20Minutes:
                    return new WorkoutFtpTest20Controller(workoutTraining);
                case WorkoutType.RampTest:
                    return new WorkoutRampTestController(workoutTraining);
                // A plain workout is a known type but not a test, so it gets an ArgumentException
                // rather than the out-of-range error.
                case WorkoutType.Workout:
                    throw new ArgumentException("The controller can only be used with FTP tests.");
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(testType), testType, "Unknown test type.");
            }
        }
    }
}
