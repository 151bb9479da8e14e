/*
 * Ride modes a networked rider can report, with Unknown first.
 */
namespace Sydenor.Backend.Training.Riders
{
    public enum NetRiderRideMode
    {
        Unknown,
        Ride,
        GroupRide,
        Race,
        Workout
    }
}
