/*
 * Holds the string keys used to look up remote configuration values, together with the group
 * identifiers that an assigned group value can be compared against.
 */
namespace Sydenor.Backend.UnityCloudServices.ABTesting.RemoteConfig
{
    public static class ABTestingConstants
    {
        public static class Keys {
            public const string AssignedGroup = "AB_GROUP_ID";
            public const string ExtendedSummaryDialog = "AB_TEST_BOOL";
            public const string RecommendedRoute = "AB_RECOMMENDED_ROUTE";
            public const string AlteredButton = "AB_ALTERED_BUTTON";
            public const string DaysInactiveForReactivationBonus = "DAYS_INACTIVE_FOR_REACTIVATION_BONUS";
            public const string AutomaticSnapshotTimestampsSeconds = "SNAPSHOT_TIMESTAMPS_SECONDS";
            public const string RatingVariant = "AB_RATING_VARIANT";
            public const string LongTermChallengeSessionsCount = "LONG_TERM_CHALLENGE_SESSIONS_COUNT";
        }

        /// <summary>
        /// Only three group ids are defined, so any other stored group string matches none of these
        /// constants.
        /// </summary>
        public static class Groups {
            public const string GroupA = "A";
            public const string GroupB = "B";
            public const string GroupC = "C";
        }
    }
}
