/*
 * Tutorial screens; None is the default value 0.
 */
namespace Sydenor.UI.Tutorial
{
    public enum TutorialScreenType
    {
        None,
        Home,
        Routes,
        Events,
        Workouts,
        Challenges,
        UserProfile,
        UserMenu
    }
}
