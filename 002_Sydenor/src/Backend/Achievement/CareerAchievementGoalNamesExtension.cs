/*
 * Converts between the goal enum and the string ids used in goal data, in both directions.
 */
namespace Sydenor.Backend.Achievement
{
    public static class CareerAchievementGoalNamesExtension
    {
        /// <summary>
        /// Any value without its own case, including Unknown, becomes "unknown".
        /// ToAchievementGoalName turns that string back into Unknown through its default branch.
        /// </summary>
        public static string ConvertToString(this CareerInAppUpdateableAchievementsGoals thiz)
        {
            switch (thiz)
            {
                case CareerInAppUpdateableAchievementsGoals.DistanceInMeters:
                    return "distanceInMeters";
                case CareerInAppUpdateableAchievementsGoals.ElevationInMeters:
                    return "elevationInMeters";
                case CareerInAppUpdateableAchievementsGoals.KCalBurned:
                    return "kilocaloriesBurned";
                case CareerInAppUpdateableAchievementsGoals.MovingTimeInSeconds:
                    return "movingTimeInSeconds";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, and any other string, including null, returns
        /// Unknown. IsCompleted uses this conversion to look up increments by goal id.
        /// </summary>
        public static CareerInAppUpdateableAchievementsGoals ToAchievementGoalName(this string name)
        {
            switch (name)
            {
                case "distanceInMeters":
                    return CareerInAppUpdateableAchievementsGoals.DistanceInMeters;
                case "elevationInMeters":
                    return CareerInAppUpdateableAchievementsGoals.ElevationInMeters;
                case "kilocaloriesBurned":
                    return CareerInAppUpdateableAchievementsGoals.KCalBurned;
                case "movingTimeInSeconds":
                    return CareerInAppUpdateableAchievementsGoals.MovingTimeInSeconds;
                default:
                    return CareerInAppUpdateableAchievementsGoals.Unknown;
            }
        }
    }
}
