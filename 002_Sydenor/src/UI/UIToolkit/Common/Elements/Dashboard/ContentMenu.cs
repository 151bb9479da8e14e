/*
 * Drives a navigation bar in one of two modes: a compact mode that shows only a back button wired
 * to a caller's action, and a dashboard mode that shows the menu and tab buttons, marks the
 * current tab and loads the user's avatar. The constructor looks up every named element under the
 * root and gives each dashboard button a fixed screen to navigate to. The two-argument
 * constructors then pick a mode, and either mode can be switched to later. A layout callback
 * applies a compact style when the root is short, and NestedNavigation chains all buttons
 * vertically for directional input.
 */
#region
using System;
using System.Linq;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.User;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;
#endregion

namespace Sydenor.UI.UIToolkit.Common.Elements.Dashboard {
    public class ContentMenu : UitkTemplateScript {
        public enum ContentMenuButton {
            Back,
            Menu,
            Search,
            Home,
            Challenge,
            Routes,
            Events,
            Workouts,
            News
        }

        /// <summary>
        /// Class marking the button of the current tab; SetDashboardMode sets it on at most one
        /// dashboard button, and on none when the tab is Back.
        /// </summary>
        private const string SelectedClassName = "selected";

        /// <summary>
        /// Class toggled together on the center box and every dashboard button when the root is
        /// shorter than 784; the back button never receives it.
        /// </summary>
        private const string CompactClassName = "compact";

        private readonly IUserProfileManager userProfileManager =
            IoC.Get<IUserProfileManager>();

        private readonly VisualElement centerButtonsBox;
        private readonly Button backButton;
        private readonly Button menuButton;
        private readonly RemoteImage avatarImage;
        private readonly Button searchButton;
        private readonly Button homeButton;
        private readonly Button challengeButton;
        private readonly Button routesButton;
        private readonly Button eventsButton;
        private readonly Button workoutsButton;
        private readonly Button newsButton;
        /// <summary>
        /// The eight buttons shown in dashboard mode and hidden in compact mode, in the
        /// top-to-bottom order NestedNavigation uses, menu first and news last; the back button is
        /// kept out of this array.
        /// </summary>
        private readonly Button[] dashboardButtons;

        /// <summary>
        /// Maps a dashboard tab to its button; any tab without a case falls to Back, for which
        /// SetDashboardMode highlights nothing. Menu is never returned here.
        /// </summary>
        public static ContentMenuButton ButtonFromTabType(DashboardScreenTab tab) =>
            tab switch {
                DashboardScreenTab.SearchTab => ContentMenuButton.Search,
                DashboardScreenTab.HomeTab => ContentMenuButton.Home,
                DashboardScreenTab.ChallengesTab => ContentMenuButton.Challenge,
                DashboardScreenTab.RouteTab => ContentMenuButton.Routes,
                DashboardScreenTab.EventTab => ContentMenuButton.Events,
                DashboardScreenTab.WorkoutTab => ContentMenuButton.Workouts,
                DashboardScreenTab.NewContentTab => ContentMenuButton.News,
                _ => ContentMenuButton.Back
            };

        public ContentMenu(VisualElement root) : base(root) {
            backButton = root.AssertQ<Button>("BackButton");
            menuButton = root.AssertQ<Button>("MenuButton");
            avatarImage = menuButton.AssertQ<RemoteImage>("AvatarImage");
            centerButtonsBox = root.AssertQ("CenterButtons");
            searchButton = root.AssertQ<Button>("SearchButton");
            homeButton = root.AssertQ<Button>("HomeButton");
            challengeButton = root.AssertQ<Button>("ChallengeButton");
            routesButton = root.AssertQ<Button>("RoutesButton");
            eventsButton = root.AssertQ<Button>("EventsButton");
            workoutsButton = root.AssertQ<Button>("WorkoutsButton");
            newsButton = root.AssertQ<Button>("NewsButton");
            dashboardButtons = new[] {
                menuButton,
                searchButton,
                homeButton,
                challengeButton,
                routesButton,
                eventsButton,
                workoutsButton,
                newsButton
            };

            // Every button except back gets a fixed navigation target here; the back button's
            // action is attached only in SetCompactMode.
            menuButton.Clicked(() => { Screens.NavigateTo(new UserMenuScreenAddress()); });
            searchButton.Clicked(() => { Screens.NavigateTo(new SearchRoutesScreenAddress()); });
            homeButton.Clicked(() => {
                Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.HomeTab));
            });
            challengeButton.Clicked(() => {
                Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.ChallengesTab));
            });
            routesButton.Clicked(() => {
                Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.RouteTab));
            });
            eventsButton.Clicked(() => {
                Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.EventTab));
            });
            workoutsButton.Clicked(() => {
                Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.WorkoutTab));
            });
            newsButton.Clicked(() => {
                Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.NewContentTab));
            });

            // Layout changes re-evaluate the root's height so the compact class follows it; see
            // OnGeometryChanged.
            root.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        /// <summary>
        /// Constructor for Compact variant of menu
        /// </summary>
        public ContentMenu(VisualElement root, Action backButtonAction) : this(root) {
            SetCompactMode(backButtonAction);
        }

        /// <summary>
        /// Constructor for Dashboard variant of menu
        /// </summary>
        public ContentMenu(VisualElement root, ContentMenuButton currentTab) : this(root) {
            SetDashboardMode(currentTab);
        }

        /// <summary>
        /// Shows only the back button and attaches the given action to it; the dashboard buttons
        /// stay hidden until SetDashboardMode runs.
        /// </summary>
        public void SetCompactMode(Action backButtonAction) {
            backButton.SetDisplay(true);
            foreach (var button in dashboardButtons) {
                button.SetDisplay(false);
            }
            backButton.Clicked(backButtonAction);
        }

        /// <summary>
        /// Each button compares itself against currentTab, so exactly one gets the selected class,
        /// or none for Back; the avatar is reloaded from the current user's profile on every call.
        /// </summary>
        public void SetDashboardMode(ContentMenuButton currentTab) {
            backButton.SetDisplay(false);
            foreach (var button in dashboardButtons) {
                button.SetDisplay(true);
            }
            menuButton.EnableInClassList(SelectedClassName, currentTab == ContentMenuButton.Menu);
            homeButton.EnableInClassList(SelectedClassName, currentTab == ContentMenuButton.Home);
            searchButton.EnableInClassList(SelectedClassName, currentTab == ContentMenuButton.Search);
            challengeButton.EnableInClassList(SelectedClassName, currentTab == ContentMenuButton.Challenge);
            routesButton.EnableInClassList(SelectedClassName, currentTab == ContentMenuButton.Routes);
            eventsButton.EnableInClassList(SelectedClassName, currentTab == ContentMenuButton.Events);
            workoutsButton.EnableInClassList(SelectedClassName, currentTab == ContentMenuButton.Workouts);
            newsButton.EnableInClassList(SelectedClassName, currentTab == ContentMenuButton.News);
            LoadAvatarImage();
        }

        /// <summary>
        /// Reads ProfileImageUrl from the user returned by userProfileManager and hands it to the
        /// RemoteImage to display.
        /// </summary>
        void LoadAvatarImage() {
            var profileImageUrl = userProfileManager.GetUser().ProfileImageUrl;
            avatarImage.Url = profileImageUrl;
        }

        private void OnGeometryChanged(GeometryChangedEvent _) {
            // Before layout is resolved the height means nothing, so the event is ignored.
            if (!Root.IsLayouted()) {
                return;
            }
            
            // The compact class on centerButtonsBox records the current state, so classes change
            // only when the height crosses 784. Example: height 700 while not compact adds the
            // class to the box and all eight buttons; a later 800 removes it; 700 again while
            // compact changes nothing.
            var isCentered = centerButtonsBox.ClassListContains(CompactClassName);
            var screenHeight = Root.resolvedStyle.height;
            if (screenHeight < 784 && !isCentered) {
                centerButtonsBox.AddToClassList(CompactClassName);
                foreach (var dashboardButton in dashboardButtons) {
                    dashboardButton.AddToClassList(CompactClassName);
                }
            } else if (screenHeight >= 784 && isCentered) {
                centerButtonsBox.RemoveFromClassList(CompactClassName);
                foreach (var dashboardButton in dashboardButtons) {
                    dashboardButton.RemoveFromClassList(CompactClassName);
                }
            }
        }

        /// <summary>
        /// Links the menu into a vertical chain: back button, then each dashboard button in array
        /// order, then the caller's down target after the last. Left and right go to the same given
        /// targets for every button.
        /// </summary>
        public void NestedNavigation(
            UitkNavigation navigation,
            UitkNavigation.NavTarget up = default,
            UitkNavigation.NavTarget down = default, 
            UitkNavigation.NavTarget left = default,
            UitkNavigation.NavTarget right = default) {
            backButton.Navigation(navigation)
                .Left(left).Right(right).Up(up).Down(dashboardButtons.First());
            for (int i = 0; i < dashboardButtons.Length; i++) {
                // Example: i = 0 (menu) links up to the back button and down to search; i = 7
                // (news) links up to workouts and down to the given down target.
                var currUp = i > 0 ? dashboardButtons[i - 1] : backButton;
                var currDown = i < dashboardButtons.Length - 1 ? dashboardButtons[i + 1] : down;
                dashboardButtons[i].Navigation(navigation)
                    .Left(left).Right(right).Up(currUp).Down(currDown);
            }
        }
    }
}
