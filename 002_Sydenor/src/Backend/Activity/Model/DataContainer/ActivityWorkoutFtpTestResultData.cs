/*
 * Holds the outcome of an FTP test workout: the workout type, the measured FTP, and the index of
 * the last test segment that was completed.
 */
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.Activity.Model.DataContainer
{
    public class ActivityWorkoutFtpTestResultData
    {
        public WorkoutType WorkoutType { get; set; }
        public int Ftp { get; set; }
        public int LastCompletedTestSegmentIndex { get; set; }
    }
}
