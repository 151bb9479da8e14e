/*
 * String ids for the achievement grid and swimlane containers. In most of them the value repeats
 * the constant's own name.
 */
namespace Sydenor.Backend.Career.Achievements.Content
{
    public static class AchievementsContent
    {
        public const string CaloriesAchievementsGridContainerId = "CaloriesAchievementsGridContainerId";
        public const string DistanceAchievementsGridContainerId = "DistanceAchievementsGridContainerId";
        /// <summary>
        /// The value says Ascent, not Elevation, so code that matches on the string must use the
        /// Ascent spelling.
        /// </summary>
        public const string ElevationAchievementsGridContainerId = "AscentAchievementsGridContainerId";
        public const string OutdoorAchievementsGridContainerId = "OutdoorAchievementsGridContainerId";
        public const string DurationAchievementsGridContainerId = "DurationAchievementsGridContainerId";
        /// <summary>
        /// This is the same string as ChallengeContent.CompletedChallengesGridContainerId, so the
        /// two constants name an equal id.
        /// </summary>
        public const string CompletedChallengesGridContainerId = "CompletedChallengesGridContainerId";
        public const string NearestAchievementsSwimlaneContainerId = "NearestAchievementsSwimlaneContainerId";
        public const string AchievementRewardSwimlaneContainerId = "AchievementRewardSwimlaneContainerId";
        public const string CountriesVisitedAchievementsGridContainerId = "CountriesVisitedAchievementsGridContainerId";
        public const string CompletedWorkoutsAchievementsGridContainerId = "CompletedWorkoutsAchievementsGridContainerId";
    }
}
