/*
 * Lists the app screens an address can identify; members have no explicit values, so each one's
 * integer is its position in declaration order, starting at zero.
 */
using System;

namespace Sydenor.Backend.ContentProvider
{
    /// <summary>
    /// Type of the screen.
    /// </summary>
    public enum ScreenType
    {
        /// <summary>
        /// DashboardScreen is 0 and RouteDetailScreen is 1; adding or moving a member shifts the
        /// integer of every member after it, which matters anywhere these values are stored or
        /// compared as numbers.
        /// </summary>
        DashboardScreen,
        RouteDetailScreen,
        EventDetailScreen,
        EventInvitationDetailScreen,
        ChallengeDetailScreen,
        TrialChallengeDetailScreen,
        WorkoutDetailScreen,
        PowerControlWorkoutDetailScreen,
        SlopeControlWorkoutDetailScreen,
        /// <summary>
        /// Shares its name with ScreenTypeAnalytics.WorkoutSelectRouteScreen, whose label is the
        /// same as the workout detail screen's.
        /// </summary>
        WorkoutSelectRouteScreen,
        TrainingPlanDetailScreen,
        CollectionDetailScreen,
        QuestLogDetailScreen,
        SearchWorkoutsFilterScreen,
        NotificationScreen,
        WeeklyGoalsDetailScreen,
        SearchRoutesScreen,
        SearchWorkoutsScreen,
        FriendsOverviewScreen,
        FriendDetailScreen,
        GlobalChallengeDetailScreen,
        GlobalChallengeStageRewardView,
        GlobalChallengeDescriptionView,
        AchievementsScreen,
        AchievementDetailScreen,
        TrophiesScreen,
        VideoPlayerScreen,
        WorkoutSettingsScreen,
        VirtualPartnerSelectionScreen,
        CollectionSortingScreen,
        SwimLaneDetailScreen,
        UserMenu,
        AvatarPreview,
        LongTermChallengeDetailScreen,
        AvatarPresets,
        SydenorPresetsScreen,
        GenderSelection,
        WelcomeToSydenor,
        UserProfile,
        Login,
        PairedDevices,
        Career,
        Garage,
        Achievements,
        TrainingPlansScreen,
        FreeWorkoutDetailScreen,
        RideSettingsScreen,
        RouteSearchFilterScreen,
        SpotlightDetailScreen,
    }
}
