/*
 * Two enums: info view kinds, and test states from NotStarted at 0 to Finished at 2.
 */
namespace Sydenor.UI.Workout.Training.FtpTest
{
    public enum FtpTestInfoViewType
    {
        Cooldown,
        Start,
        Violation
    }

    public enum FtpTestState
    {
        NotStarted,
        Running,
        Finished
    }
}
