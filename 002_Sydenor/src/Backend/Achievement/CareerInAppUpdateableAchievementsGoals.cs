/*
 * Achievement goal kinds with fixed numbers, where zero is Unknown and so is the enum's default
 * value.
 */
namespace Sydenor.Backend.Achievement
{
    public enum CareerInAppUpdateableAchievementsGoals
    {
        Unknown = 0,
        DistanceInMeters = 1,
        ElevationInMeters = 2,
        MovingTimeInSeconds = 3,
        KCalBurned = 4,
    }
}
