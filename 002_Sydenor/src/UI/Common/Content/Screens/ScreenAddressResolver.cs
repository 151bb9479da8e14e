/*
 * Turns a screen address into a newly created screen, choosing how to build it from the address's
 * ScreenType. Types that ScreenTypeHelper.IsLegacyScreen reports as legacy go through a second
 * switch, which builds some screens through UIScreen.CreateScreen with base, desktop, mobile and
 * Apple TV classes. All other types are built either through UitkScreensManager or directly with
 * UIRect.Create. Several screen types map to the same class, so the class alone does not identify
 * the address. A type that neither switch lists throws ArgumentOutOfRangeException, and this class
 * does not catch it.
 */
using WelcomeToSydenorScreen = Sydenor.UI.UIToolkit.Tutorial.WelcomeToSydenorScreen;
using System;
using PeldaRia.UI;
using Sydenor.Backend.ContentProvider;
using Sydenor.UI.Common.Content.Layouts;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Device;
using Sydenor.UI.Friend.Dialogs;
using Sydenor.UI.GlobalChallenge.Dialogs;
using Sydenor.UI.Login;
using Sydenor.UI.Notification;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Detail;
using Sydenor.UI.UIToolkit.Detail.Collection;
using Sydenor.UI.UIToolkit.Dashboard;
using Sydenor.UI.UIToolkit.Ftp;
using Sydenor.UI.UIToolkit.Search.RouteSearch;
using Sydenor.UI.UIToolkit.Search.WorkoutSearch;
using Sydenor.UI.UIToolkit.Search.Sort;
using Sydenor.UI.UserProfile;
using Sydenor.UI.UIToolkit.UserProfile;
using Sydenor.UI.UserProfile.AvatarSetup;
using Sydenor.UI.UserProfile.Career;
using Sydenor.UI.Workout.Search.FilterPanel;
using Sydenor.UI.UIToolkit.Garage;
using Sydenor.UI.ContentMenu;
using Sydenor.UI.ContentMenu.Buttons;
using Sydenor.UI.UIToolkit.Tutorial;
using Sydenor.UI.Tutorial;
using Sydenor.UI.Common.VideoPlayer;


namespace Sydenor.UI.Common.Content.Screens
{
    public class ScreenAddressResolver
    {
        /// <summary>
        /// The legacy check runs first, so a type listed in both switches is built by the legacy
        /// path. A null address throws when ScreenType is read.
        /// </summary>
        public IScreen ResolveScreenAddress(IScreenAddress address)
        {
            if(ScreenTypeHelper.IsLegacyScreen(address.ScreenType))
                return ResolveLegacyScreenForAddress(address);
            return ResolveScreenForAddress(address);
        }

        private IScreen ResolveScreenForAddress(IScreenAddress address)
        {
            // The resolver holds no state, so the result depends only on the address passed in.
            switch (address.ScreenType)
            {
                case ScreenType.DashboardScreen:
                    return UitkScreensManager.Instance.InstantiateScreen<DashboardContentScreen>();
                case ScreenType.WorkoutSettingsScreen:
                    return UitkScreensManager.Instance.InstantiateScreen<WorkoutFtpSettingsScreen>();
                case ScreenType.SearchWorkoutsFilterScreen:
                    // UIRect.Create builds this screen directly, without UitkScreensManager; the
                    // switch mixes both ways of creating screens, one chosen for each type.
                    return UIRect.Create<WorkoutFilterOverlayScreen>();
                case ScreenType.NotificationScreen:
                    return UIRect.Create<NotificationOverlayScreen>();
                case ScreenType.CollectionSortingScreen:
                    return UitkScreensManager.Instance.InstantiateScreen<SortingScreen>();
                case ScreenType.SearchRoutesScreen:
                    return UitkScreensManager.Instance.InstantiateScreen<RouteSearchScreen>();
                case ScreenType.SearchWorkoutsScreen:
                    return UitkScreensManager.Instance.InstantiateScreen<WorkoutSearchScreen>();
                case ScreenType.TrainingPlansScreen:
                    return UitkScreensManager.Instance.InstantiateScreen<TrainingPlansScreen>();
                case ScreenType.TrophiesScreen:
                    return UitkScreensManager.Instance.InstantiateScreen<TrophiesScreen>();
                // All eight detail types here share DetailContentScreen.
                case ScreenType.RouteDetailScreen:
                case ScreenType.EventDetailScreen:
                case ScreenType.EventInvitationDetailScreen:
                case ScreenType.ChallengeDetailScreen:
                case ScreenType.WorkoutDetailScreen:
                case ScreenType.PowerControlWorkoutDetailScreen:
                case ScreenType.SlopeControlWorkoutDetailScreen:
                case ScreenType.TrainingPlanDetailScreen:
                    return UitkScreensManager.Instance.InstantiateScreen<DetailContentScreen>();
                // Collection and swim lane details both use CollectionScreen.
                case ScreenType.CollectionDetailScreen:
                case ScreenType.SwimLaneDetailScreen:
                    return UitkScreensManager.Instance.InstantiateScreen<CollectionScreen>();
                // These eight types share SimpleContentScreen, which has a back-button menu and a
                // row content view.
                case ScreenType.TrialChallengeDetailScreen:
                case ScreenType.QuestLogDetailScreen:
                case ScreenType.WeeklyGoalsDetailScreen:
                case ScreenType.FriendsOverviewScreen:
                case ScreenType.GlobalChallengeDetailScreen:
                case ScreenType.AchievementsScreen:
                case ScreenType.AchievementDetailScreen:
                case ScreenType.LongTermChallengeDetailScreen:
                    return UIRect.Create<SimpleContentScreen>();
                case ScreenType.FriendDetailScreen:
                    return UIRect.Create<FriendDetailOverlayScreen>();
                case ScreenType.UserMenu:
                    return UIRect.Create<UserMenuScreen>();
                case ScreenType.AvatarPreview:
                    return UIRect.Create<AvatarPreviewScreen>();
                case ScreenType.GlobalChallengeStageRewardView:
                    return UIRect.Create<GlobalChallengeStageRewardScreen>();
                case ScreenType.GlobalChallengeDescriptionView:
                    return UIRect.Create<GlobalChallengeDescriptionScreen>();
                case ScreenType.VideoPlayerScreen:
                    return UIRect.Create<VideoPlayerScreen>();
                case ScreenType.GenderSelection:
                    return UitkScreensManager.Instance.InstantiateScreen<GenderSelectionScreen>();
                case ScreenType.SydenorPresetsScreen:
                    return UitkScreensManager.Instance.InstantiateScreen<SydenorPresetsScreen>();
                // This name refers to the alias at the top of the file, which points to the
                // UIToolkit tutorial namespace.
                case ScreenType.WelcomeToSydenor:
                    return UitkScreensManager.Instance.InstantiateScreen<WelcomeToSydenorScreen>();
                default:
                    // The message includes the resolver's full type name and the address's string
                    // form.
                    throw new ArgumentOutOfRangeException(nameof(address), $"Resolver {this.GetType().FullName} is unable to resolve screen address {address}");
            }
        }

        private IScreen ResolveLegacyScreenForAddress(IScreenAddress address)
        {
            // A UserProfileScreenAddress is handled before the switch, whatever its ScreenType, so
            // that its scroll-to-statistics option can be applied. A plain address with
            // ScreenType.UserProfile builds the same screen without setting that option.
            if(address is UserProfileScreenAddress userAddress)
            {
                // Login and career pass separate Mobile and AppleTv classes in the third and
                // fourth positions, but the profile screen passes ProfileScreenBase and
                // ProfileScreenDesktop there.
                var screen = UIScreen.CreateScreen<ProfileScreenBase, ProfileScreenDesktop, ProfileScreenBase, ProfileScreenDesktop>();
                screen.SetScrollToStats(userAddress.ScrollToStatistiscs);
                return screen;
            }
            // Garage and avatar presets are classed as legacy but are still built through
            // UitkScreensManager, and paired devices are built by their own factory.
            return address.ScreenType switch
            {
                ScreenType.Login => UIScreen.CreateScreen<LoginScreenBase, LoginScreenDesktop, LoginScreenMobile, LoginScreenAppleTv>(),
                ScreenType.UserProfile => UIScreen.CreateScreen<ProfileScreenBase, ProfileScreenDesktop, ProfileScreenBase, ProfileScreenDesktop>(),
                ScreenType.Career => UIScreen.CreateScreen<CareerDetailScreenBase, CareerDetailScreenDesktop, CareerDetailScreenMobile, CareerDetailScreenAppleTv>(),
                ScreenType.Garage => UitkScreensManager.Instance.InstantiateScreen<GarageScreen>(),
                ScreenType.AvatarPresets => UitkScreensManager.Instance.InstantiateScreen<AvatarPresetSetupScreen>(),
                ScreenType.PairedDevices => PairedDevicesScreenFactory.CreateScreen(),
                _ => throw new ArgumentOutOfRangeException(nameof(address), $"Resolver {this.GetType().FullName} is unable to resolve screen address {address}"),
            };
        }
    }
}
