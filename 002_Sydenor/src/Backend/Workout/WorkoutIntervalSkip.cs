namespace Sydenor.Backend.Workout
{
    /// <summary>
    /// A jump forward in a workout: at TrainingTime (s) of riding, the workout was at WorkoutTime
    /// and the rest of the interval, Duration seconds, was skipped.
    /// </summary>
    public class WorkoutIntervalSkip
    {
        public double TrainingTime { get; set; }
        public double WorkoutTime { get; set; }
        public double Duration { get; set; }
    }
}
