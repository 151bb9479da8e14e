/*
 * Route is 0 and Workout is 1.
 */
namespace Sydenor.UI.Training.Analytics
{
    public enum RideNextType
    {
        Route = 0,
        Workout = 1
    }
}
