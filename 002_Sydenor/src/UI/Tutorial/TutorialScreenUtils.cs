/*
 * Maps the screen system's current address to a TutorialScreenType. Dashboard addresses map by
 * active tab, a basic address maps only when it is the user profile, and the user menu address
 * maps directly; anything else, including a null address, yields None.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common;
using ScreenSystem = Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Tutorial {
    public static class TutorialScreenUtils {
        public static TutorialScreenType GetCurrentScreenType() {
            switch (ScreenSystem.Screens.CurrentAddress) {
                // For example, a dashboard address whose ActiveTab is RouteTab yields Routes; any
                // unlisted tab yields None.
                case DashboardScreenAddress dashboardScreenAddress:
                    return dashboardScreenAddress.ActiveTab switch {
                        DashboardScreenTab.HomeTab => TutorialScreenType.Home,
                        DashboardScreenTab.RouteTab => TutorialScreenType.Routes,
                        DashboardScreenTab.WorkoutTab => TutorialScreenType.Workouts,
                        DashboardScreenTab.EventTab => TutorialScreenType.Events,
                        DashboardScreenTab.ChallengesTab => TutorialScreenType.Challenges,
                        _ => TutorialScreenType.None
                    };
                case BasicScreenAddress basicScreenAddress:
                    return basicScreenAddress.ScreenType switch {
                        ScreenType.UserProfile => TutorialScreenType.UserProfile,
                        _ => TutorialScreenType.None
                    };
                case UserMenuScreenAddress:
                    return TutorialScreenType.UserMenu;
                default:
                    return TutorialScreenType.None;
            }
        }
    }
}
