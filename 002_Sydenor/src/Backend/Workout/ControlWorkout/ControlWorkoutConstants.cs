/*
 * Tuning values for control workouts: an id, a coin rate, slope default, bounds and steps, and
 * power steps and bounds.
 */
namespace Sydenor.Backend.Workout.ControlWorkout
{
    public static class ControlWorkoutConstants
    {
        public const string ControlWorkoutId = "control-workout";
        public const int ControlWorkoutCoinsPerMinute = 7;
        public const float SlopeControlWorkoutDefaultSlope = 0.03f;
        public const float SlopeControlWorkoutMinSlope = -0.01f;
        public const float SlopeControlWorkoutMaxSlope = 0.2f;
        /// <summary>
        /// For slope, the click step is one fifth of the hold step (0.001 against 0.005), and power
        /// follows the same ratio (5 against 25).
        /// </summary>
        public const float SlopeControlWorkoutAdjustStepClick = 0.001f;
        public const float SlopeControlWorkoutAdjustStepHold = 0.005f;
        public const int PowerControlWorkoutAdjustStepClick = 5;
        public const int PowerControlWorkoutAdjustStepHold = 25;
        /// <summary>
        /// Starting from the minimum of 0, it takes 400 increases of 5 to reach the 2000 maximum.
        /// </summary>
        public const double TrainingPowerIncrease = 5d;
        public const double TrainingPowerMin = 0d;
        public const double TrainingPowerMax = 2000d;
    }
}
