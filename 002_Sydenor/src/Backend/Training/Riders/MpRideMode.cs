namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// How a rider takes part in a multiplayer session.
    /// </summary>
    public enum MpRideMode
    {
        Unknown = 0,
        Ride,
        Free,
        Workout,
        GroupRide,
        Race
    }
}
