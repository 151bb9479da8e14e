/*
 * Kind of training a loading screen is shown for, numbered explicitly from 0 to 6.
 */
namespace Sydenor.Backend.LoadingScreens
{
    public enum TrainingLoadingScreenContentType
    {
        Unknown = 0, //All Ride
        Tutorial = 1,
        Spectate = 2,
        Workout = 3,
        JustRide = 4,
        Event = 5,
        TimeTrial = 6
    }
}
