/*
 * Holds an FTP value together with whether automatic estimation mode is on.
 */
namespace Sydenor.UI.Workout.Dialogs.WorkoutSettings
{
    public struct FtpSettingState
    {
        public int Ftp;
        public bool AutoEstimatedFtpMode;
    }
}
