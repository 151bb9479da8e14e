/*
 * Groups the string labels sent to analytics into content data types, dashboard tabs and screen
 * types. Screen labels form slash-separated paths under dashboard, so detail screens read
 * dashboard/detail/<kind> and views inside them add one more segment.
 */
namespace Sydenor.Backend.ContentProvider
{
    public static class AddressableConstants
    {
        /// <summary>
        /// Labels naming which kind of content an analytics event concerns, from whole routes down
        /// to single tiles or challenge tasks.
        /// </summary>
        public static class ContentDataTypeAnalytics
        {
            public const string Route = "route";
            public const string RouteSearchTag = "route-search-tag";
            public const string RouteCollectionTile = "route-collection-tile";
            public const string RouteSegmentLeaderboardTile = "route-segment-leaderboard-tile";
            public const string Workout = "workout";
            public const string Challenge = "challenge";
            public const string GlobalChallenge = "global-challenge";
            public const string GlobalChallengeStage = "global-challenge-stage";
            public const string TrialChallenge = "trial-challenge";
            public const string TrialChallengeTask = "trial-challenge-task";
            public const string TrialChallengeReward = "trial-challenge-reward";
            public const string Event = "event";
            public const string TrainingPlan = "training-plan";
            public const string Collection = "collection";
            public const string Blog = "blog";
            public const string QuestLog = "quest-log";
            public const string WeeklyGoals = "weekly-goals";
            public const string Friend = "friend";
            public const string Reward = "reward";
            public const string LongTermChallenge = "long-term-challenge";
            public const string Achievement = "achievement";
            public const string AchievementReward = "achievement-reward";
            public const string AddressRedirect = "address-redirect";
            public const string SlopeControlWorkoutDetail = "slope-control-workout-detail";
            public const string PowerControlWorkoutDetail = "power-control-workout-detail";
            public const string WorkoutCollectionTile = "workout-collection-tile";
            public const string CustomTile = "custom-tile";
            public const string NewContent = "new-content";
            public const string PromoTile = "promo-tile";
        }

        /// <summary>
        /// Labels for dashboard tabs; DashboardScreenTab has seven members but only five have a
        /// label here, with ChallengesTab and NewContentTab absent.
        /// </summary>
        public static class ScreenTabAnalytics
        {
            /// <summary>
            /// Values do not follow the enum names: events, routes and workouts are plural while
            /// home and search are not, so read them from here.
            /// </summary>
            public const string HomeTab = "home";
            public const string SearchTab = "search";
            public const string EventTab = "events";
            public const string RouteTab = "routes";
            public const string WorkoutTab = "workouts";
        }

        /// <summary>
        /// Screen labels; detail screens sit under dashboard/detail, while most other screens use
        /// one segment.
        /// </summary>
        public static class ScreenTypeAnalytics
        {
            public const string DashboardScreen = "dashboard";
            /// <summary>
            /// Detail paths reuse the content type label as their last segment, so route gives
            /// dashboard/detail/route.
            /// </summary>
            public const string RouteDetailScreen = "dashboard/detail/route";
            public const string EventDetailScreen = "dashboard/detail/event";
            public const string ChallengeDetailScreen = "dashboard/detail/challenge";
            public const string TrialChallengeDetailScreen = "dashboard/detail/trial-challenge";
            public const string WorkoutDetailScreen = "dashboard/detail/workout";
            public const string PowerControlWorkoutDetailScreen = "dashboard/detail/power-control-workout";
            public const string SlopeControlWorkoutDetailScreen = "dashboard/detail/slope-control-workout";
            public const string FriendsOverviewScreen = "dashboard/overview/friends";
            public const string FriendDetailScreen = "dashboard/detail/friend";
            public const string GlobalChallengeDetailScreen = "dashboard/detail/global-challenge";
            /// <summary>
            /// Views within the global challenge detail screen append one segment to that screen's
            /// path.
            /// </summary>
            public const string GlobalChallengeStageRewardView = "dashboard/detail/global-challenge/stage-reward";
            public const string GlobalChallengeDescriptionView = "dashboard/detail/global-challenge/description";
            /// <summary>
            /// Holds a single segment rather than a full path, unlike the other entries here.
            /// </summary>
            public const string WorkoutSelectionScreenAnalyticsPathSuffix = "select-route";
            /// <summary>
            /// Has the same value as WorkoutDetailScreen, so these two screens share one analytics
            /// label.
            /// </summary>
            public const string WorkoutSelectRouteScreen = "dashboard/detail/workout";
            public const string TrainingPlanDetailScreen = "dashboard/detail/training-plan";
            public const string CollectionDetailScreen = "dashboard/detail/collection";
            public const string QuestLogDetailScreen = "dashboard/detail/quest-log";
            /// <summary>
            /// Sits under the quest-log detail path, as a reward preview view of that screen.
            /// </summary>
            public const string AvatarPreviewScreen = "dashboard/detail/quest-log/reward-preview";
            public const string WeeklyGoalsDetailScreen = "dashboard/detail/weekly-goals";
            /// <summary>
            /// Most of the following screens sit outside the dashboard and use a bare one-segment
            /// label.
            /// </summary>
            public const string RideSettingsScreen = "ride-settings";
            public const string WorkoutSettingsScreen = "workout-settings";
            public const string VirtualPartnerSelectionScreen = "virtual-partner-selection";
            public const string UserMenuScreen = "user-menu";
            public const string MoreMenuScreen = "more-menu";
            public const string UserProfile = "user-profile";
            public const string AppMenu = "menu";
            public const string Login = "login";
            public const string PairedDevices = "paired-devices";
            public const string CollectionSortingScreen = "collection-sorting";
            public const string NotificationScreen = "notification-screen";
            /// <summary>
            /// Placed after the one-segment labels but follows the dashboard/detail pattern of the
            /// earlier detail screens.
            /// </summary>
            public const string LongTermChallengeDetailScreen = "dashboard/detail/long-term-challenge";
        }
    }
}
