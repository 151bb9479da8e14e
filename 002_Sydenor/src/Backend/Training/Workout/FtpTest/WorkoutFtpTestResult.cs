using Sydenor.Backend.Workout;

namespace Sydenor.Backend.Training.Workout.FtpTest
{
    /// <summary>
    /// The outcome of an FTP test ride: the FTP (W) found and the last test segment completed.
    /// </summary>
    public class WorkoutFtpTestResult
    {
        public WorkoutType WorkoutType { get; set; }
        public bool Success { get; set; }
        public int Ftp { get; set; }
        public int LastCompletedTestSegmentIndex { get; set; }
    }
}
