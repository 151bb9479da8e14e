/*
 * Kinds of content data, grouped by area: collections, routes, workouts, challenges, events,
 * rewards, training plans, friends, achievements, spotlights and more. Unknown is first, so it is
 * zero and the default value.
 */
namespace Sydenor.Backend.ContentProvider.Enums
{
    public enum ContentDataType
    {
        Unknown,

        CollectionDetail,

        RouteTile,
        RouteDetail,
        RouteSearchTag,

        RouteCollectionTile,

        Workout,
        FreeWorkoutDetail,
        WorkoutDetail,
        WorkoutCollectionTile,

        Challenge,
        GlobalChallenge,
        GlobalChallengeStage,
        TrialChallenge,
        TrialChallengeTask,
        TrialChallengeReward,

        EventTile,
        EventDetail,

        Reward,

        TrainingPlan,
        Blog,
        QuestLog,

        WeeklyGoals,

        Friend,
        FriendsHeader,

        Achievement,

        AchievementReward,

        SpotlightTile,
        SpotlightDetail,

        Video,

        NewContent,
        BackgroundUrl,
        AddressRedirect
    }
}
