/*
 * Shared string keys for content. They are container ids for generic sections such as the header,
 * route profile, action buttons and data table, and for home-tab swimlanes, plus parameter names
 * for sort settings and training-plan options.
 */
namespace Sydenor.Backend.ContentProvider
{
    public static class ContentProviderConstants
    {
        public const string HeaderContainerId = "HeaderContainerId";
        public const string RouteProfileContainerId = "RouteProfileContainerId";
        public const string ActionButtonsContainerId = "ActionButtonsContainerId";
        public const string DataTableContainerId = "DataTableContainerId";

        /// <summary>
        /// Each home-tab id's value is exactly the constant's own name.
        /// </summary>
        public const string HomeTabUserCollectionsWithWeeklyGoalsSwimLaneContainerId = "HomeTabUserCollectionsWithWeeklyGoalsSwimLaneContainerId";
        public const string HomeTabTopContentSwimLaneContainerId = "HomeTabTopContentSwimLaneContainerId";
        public const string HomeTabRecommendedRoutesSwimLaneContainerId = "HomeTabRecommendedRoutesSwimLaneContainerId";
        public const string HomeTabRecommendedWorkoutsSwimLaneContainerId = "HomeTabRecommendedWorkoutsSwimLaneContainerId";
        public const string HomeTabSydenorEventsSwimLaneContainerId = "HomeTabSydenorEventsSwimLaneContainerId";
        public const string HomeTabTrainingPlansSwimLaneContainerId = "HomeTabTrainingPlansSwimLaneContainerId";
        public const string HomeTabSpotlightSwimLaneContainerId = "HomeTabSpotlightSwimLaneContainerId";
        public const string HomeTabChallengesSwimLaneContainerId = "HomeTabChallengesSwimLaneContainerId";

        /// <summary>
        /// Parameter names that carry a sort key and a sort order; each value is its constant name
        /// without the ParamName suffix.
        /// </summary>
        public const string SortSettingsSortKeyParamName = "SortSettingsSortKey";
        public const string SortSettingsSortOrderParamName = "SortSettingsSortOrder";

        /// <summary>
        /// Unlike the other keys here, these two values are lowercase and hyphenated, so they do
        /// not match their constant names.
        /// </summary>
        public const string TrainingPlanBlockWorkoutIdsParamName = "training-plan-block-workout-ids";
        public const string TrainingPlanNoProgressParamName = "training-plan-no-progress";
    }
}
