/*
 * The two modes for the next ride, Ride and Challenge, under training analytics.
 */
namespace Sydenor.UI.Training.Analytics
{
    public enum RideNextMode { Ride, Challenge }
}
