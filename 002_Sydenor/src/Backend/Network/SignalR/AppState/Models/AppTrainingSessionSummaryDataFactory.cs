using Sydenor.Backend.Activity.Summary.Model;

namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public static class AppTrainingSessionSummaryDataFactory
    {
        /// <summary>
        /// An FTP test starts with SaveFtp set when the test raised the FTP; the user may toggle it.
        /// </summary>
        public static AppTrainingSessionSummaryData CreateSummary(ActivitySummaryViewModel summary)
        {
            var ftp = (summary as WorkoutActivitySummaryViewModel)?.FtpTestResult;
            return new AppTrainingSessionSummaryData
            {
                Title = summary.Title,
                EarnedExperience = summary.EarnedExperience,
                EarnedCoins = summary.EarnedCoins,
                FtpTest = ftp == null ? null : new AppTrainingSessionFtpTestData
                {
                    NewFtp = ftp.NewFtp, OldFtp = ftp.UserFtp, IsCompleted = ftp.IsCompleted, SaveFtp = ftp.FtpIncreased
                }
            };
        }
    }
}
