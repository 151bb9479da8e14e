/*
 * Pairs an FTP test result with the user's FTP before the test, and derives the new value, whether
 * it rose, and whether the test counts as completed.
 */
using Sydenor.Backend.Activity.Model.DataContainer;
using Sydenor.Backend.Workout;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class ActivitySummaryFtpTestViewModel
    {
        public ActivityWorkoutFtpTestResultData FtpResult { get; }
        public double UserFtp { get; }
        public int NewFtp => FtpResult?.Ftp ?? 0;
        /// <summary>
        /// A missing result gives NewFtp 0, so this is false for any positive previous FTP.
        /// </summary>
        public bool FtpIncreased => NewFtp > UserFtp;

        public ActivitySummaryFtpTestViewModel(ActivityWorkoutFtpTestResultData ftpTestResult, double userFtp)
        {
            UserFtp = userFtp;
            FtpResult = ftpTestResult;
        }

        /// <summary>
        /// A ramp test counts only when its last completed segment index is above 2, meaning index
        /// 3 or later. A 20-minute test always counts, and other types or a null result do not.
        /// </summary>
        public bool IsCompleted => FtpResult?.WorkoutType switch
        {
            WorkoutType.RampTest => (FtpResult.LastCompletedTestSegmentIndex > 2),
            WorkoutType.FtpTest20Minutes => true,
            _ => false
        };
    }
}
