/*
 * Tutorial steps, mostly named as screen-to-screen moves, numbered implicitly from 0 to 7.
 */
namespace Sydenor.UI.Tutorial.NewUserTutorial
{
    public enum NewUserTutorialType
    {
        HomeIntroToUserProfile,
        UserProfileMenuToUserProfile,
        UserProfileToHome,

        HomeToChallenges,
        ChallengesToRoutes,
        RoutesToEvents,
        EventsToWorkouts,
        WorkoutsOutro,
    }
}
