/*
 * Ride is the zero default; Challenge is the alternative.
 */
namespace Sydenor.Backend.Training.Analytics
{
    public enum RideNextMode
    {
        Ride = 0,
        Challenge = 1,
    }
}
