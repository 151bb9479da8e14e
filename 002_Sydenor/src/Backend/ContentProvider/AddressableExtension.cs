/*
 * Turns dashboard tab and screen enum values into lowercase string identifiers for analytics.
 * Screen types become slash-separated paths, with detail and overview screens nested under
 * "dashboard". Each method is a single switch with no state. Any value not listed falls back to
 * the enum member name in lowercase.
 */
namespace Sydenor.Backend.ContentProvider
{
    public static class AddressableExtension
    {
        /// <summary>
        /// Three tabs map to plural labels ("events", "routes", "workouts"), while the home and
        /// search tabs map to singular ones.
        /// </summary>
        public static string ToAnalyticValue(this DashboardScreenTab value)
        {
            switch (value)
            {
                case DashboardScreenTab.HomeTab:
                    return "home";
                case DashboardScreenTab.SearchTab:
                    return "search";
                case DashboardScreenTab.EventTab:
                    return "events";
                case DashboardScreenTab.RouteTab:
                    return "routes";
                case DashboardScreenTab.WorkoutTab:
                    return "workouts";
                default:
                    // An unlisted tab gives its full member name lowercased, with the "Tab" suffix
                    // kept, so it will not follow the short labels above. ToLower() uses the
                    // current culture's casing rules.
                    return value.ToString().ToLower();
            }
        }

        /// <summary>
        /// Most detail screens share the "dashboard/detail/" prefix. Sub-views such as the global
        /// challenge stage reward add one more path segment under their parent screen.
        /// </summary>
        public static string ToAnalyticValue(this ScreenType value)
        {
            switch (value)
            {
                case ScreenType.DashboardScreen:
                    return "dashboard";
                case ScreenType.RouteDetailScreen:
                    return "dashboard/detail/route";
                case ScreenType.EventDetailScreen:
                    return "dashboard/detail/event";
                case ScreenType.ChallengeDetailScreen:
                    return "dashboard/detail/challenge";
                case ScreenType.TrialChallengeDetailScreen:
                    return "dashboard/detail/trial-challenge";
                case ScreenType.WorkoutDetailScreen:
                    return "dashboard/detail/workout";
                case ScreenType.PowerControlWorkoutDetailScreen:
                    return "dashboard/detail/power-control-workout";
                case ScreenType.SlopeControlWorkoutDetailScreen:
                    return "dashboard/detail/slope-control-workout";
                // WorkoutSelectRouteScreen reports the same path as WorkoutDetailScreen, so
                // analytics cannot tell the two screens apart by this value.
                case ScreenType.WorkoutSelectRouteScreen:
                    return "dashboard/detail/workout";
                case ScreenType.TrainingPlanDetailScreen:
                    return "dashboard/detail/training-plan";
                case ScreenType.CollectionDetailScreen:
                    return "dashboard/detail/collection";
                case ScreenType.WorkoutSettingsScreen:
                    return "workout-settings";
                case ScreenType.VirtualPartnerSelectionScreen:
                    return "virtual-partner-selection";
                case ScreenType.UserProfile:
                    return "user-profile";
                case ScreenType.Login:
                    return "login";
                case ScreenType.PairedDevices:
                    return "paired-devices";
                case ScreenType.QuestLogDetailScreen:
                    return "dashboard/detail/quest-log";
                case ScreenType.WeeklyGoalsDetailScreen:
                    return "dashboard/detail/weekly-goals";
                case ScreenType.UserMenu:
                    return "user-menu";
                // AvatarPreview is reported as a child of the quest log detail path rather than
                // under its own name.
                case ScreenType.AvatarPreview:
                    return "dashboard/detail/quest-log/reward-preview";
                case ScreenType.CollectionSortingScreen:
                    return "collection-sorting";
                case ScreenType.FriendsOverviewScreen:
                    return "dashboard/overview/friends";
                case ScreenType.FriendDetailScreen:
                    return "dashboard/detail/friend";
                case ScreenType.NotificationScreen:
                    return "notification-screen";
                case ScreenType.GlobalChallengeDetailScreen:
                    return "dashboard/detail/global-challenge";
                case ScreenType.GlobalChallengeStageRewardView:
                    return "dashboard/detail/global-challenge/stage-reward";
                case ScreenType.GlobalChallengeDescriptionView:
                    return "dashboard/detail/global-challenge/description";
                case ScreenType.LongTermChallengeDetailScreen:
                    return "dashboard/detail/long-term-challenge";
                default:
                    // An unlisted screen gives its member name lowercased, without hyphens or a
                    // "dashboard" prefix, so it will not fit the path style of the mapped cases.
                    return value.ToString().ToLower();
            }
        }
    }
}
