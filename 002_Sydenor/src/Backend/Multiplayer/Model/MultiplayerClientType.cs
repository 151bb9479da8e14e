/*
 * Client roles with fixed values zero to seven. They are plain values, not flags: RideWatch | Ride
 * gives 3, which is already RaceWatch.
 */
namespace Sydenor.Backend.Multiplayer.Model
{
    public enum MultiplayerClientType
    {
        None = 0,
        RideWatch = 1,
        Ride = 2,
        RaceWatch = 3,
        RaceRide = 4,
        GroupRide = 5,
        GroupRideWatch = 6,
        WorkoutRide = 7,
    }
}
