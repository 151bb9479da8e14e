/*
 * Implicit values run 0 to 5, then AcceptRideAgain jumps to 7, leaving 6 unassigned.
 */
namespace Sydenor.UI.Training.Analytics
{
    public enum RideNextAnalyticsActionType
    {
        FailedToShowDialog,
        AcceptViaClick,
        AcceptViaPedalling,
        AcceptViaCompApp,
        DeclineViaClick,
        DeclineViaCompApp,
        AcceptRideAgain = 7
    }
}
