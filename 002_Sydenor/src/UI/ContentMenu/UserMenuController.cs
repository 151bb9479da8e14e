/*
 * Supplies data and actions to the user menu screen on the same GameObject. Awake resolves the
 * screen component and backend services from the IoC container. Start then launches two
 * asynchronous lookups, for weekly goals and for new-feature entries, whose results set the state
 * of the matching screen buttons. The remaining public methods are the menu's actions: each one
 * navigates to or pushes a screen, dispatches an app command, quits, or opens the riders portal.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Achievement.Content;
using Sydenor.Backend.Content;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Device;
using Sydenor.Backend.Friend.Content;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Sort;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using Sydenor.Backend.WeeklyGoal;
using Sydenor.Backend.WeeklyGoal.Content;
using Sydenor.Backend.WeeklyGoal.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Command;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Device;
using Sydenor.UI.Menu;
using Sydenor.UI.Subscription.Command;
using Sydenor.UI.Training.Command;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Settings;
using Sydenor.UI.Update.New;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;
using AboutScreenAppleTv = Sydenor.UI.Menu.AboutScreenAppleTv;

namespace Sydenor.UI.ContentMenu
{
    public class UserMenuController : MonoBehaviourWithLog
    {
        private IUserProfileManager userProfileManager;
        private List<WhatsNewEntry> newFeaturesList;
        private AppVersionManager updater;
        private WeeklyGoalManager weeklyGoalsManager;
        private SydenorUrlProvider sydenorUrlProvider;

        private IAppCommandDispatcher commandDispatcher;
        private UserMenuScreen screen;

        /// <summary>
        /// Needs a UserMenuScreen on the same GameObject, and the IoC container and UIController
        /// must be ready before Awake runs.
        /// </summary>
        protected void Awake()
        {
            screen = GetComponent<UserMenuScreen>();
            userProfileManager = IoC.Get<IUserProfileManager>();
            updater = IoC.Get<AppVersionManager>();
            weeklyGoalsManager = IoC.Get<WeeklyGoalManager>();
            sydenorUrlProvider = IoC.Get<SydenorUrlProvider>();

            commandDispatcher = UIController.Instance.AppCommandDispatcher;
        }

        protected void Start()
        {
            // Neither task is awaited, so Start returns at once and the two lookups can finish in
            // either order.
            CheckWeeklyGoals().AsyncCall();
            CheckNewFeatures().AsyncCall();
        }

        public string GetUsername() => userProfileManager.GetUser().Username;
        public string GetEmail() => userProfileManager.GetUser().Email;

        /// <summary>
        /// Check if app has new features
        /// </summary>
        private async Task CheckNewFeatures()
        {
            newFeaturesList = await updater.GetUpdateFeatureList();
            // In Unity a destroyed component compares equal to null, so this keeps the result away
            // from a screen that was torn down during the await.
            if (this == null) return; // dirty workaround for null screen

            // The button state comes from whether the list is null or empty, and the list is kept
            // for ShowNews.
            screen.SetWhatsNewButton(newFeaturesList.IsNullOrEmpty());
        }

        /// <summary>
        /// Gets weekly goals data and updates the weekly goals button
        /// </summary>
        public async Task CheckWeeklyGoals()
        {
            (List<WeeklyGoalData> goals, _) = await weeklyGoalsManager.GetWeeklyGoalsAsync();
            if (this == null) return; // dirty workaround for null screen
            // The second element of the result is ignored; only whether the goals list is null or
            // empty reaches the screen.
            screen.SetWeeklyGoalsButton(goals.IsNullOrEmpty());
        }

        public void ShowWeeklyGoals() =>
            Screens.NavigateTo(new WeeklyGoalsDetailScreenAddress());

        public void ShowNews()
        {
            AppUpdatedScreenBase screen = UIScreen.CreateScreen<AppUpdatedScreenBase, AppUpdatedScreenDesktop, AppUpdatedScreenBase, AppUpdatedScreenDesktop>();
            // Passes the list stored by CheckNewFeatures, which stays null until that lookup has
            // finished.
            screen.Set(newFeaturesList);
            Screens.Push(screen);
        }

        public void Logout() =>
            UIController.Instance.AppCommandDispatcher.Dispatch(new LogoutCommand());

        public void Quit() =>
            ApplicationUtils.Quit();

        public void ShowCustomizationScreen() =>
            Screens.NavigateTo(new BasicScreenAddress(ScreenType.AvatarPresets));

        public void ShowFriendsScreen() =>
            Screens.NavigateTo(new FriendsOverviewScreenAddress());

        public void ShowProfile() =>
            Screens.NavigateTo(new BasicScreenAddress(ScreenType.UserProfile));

        public void ShowStatistics() =>
            Screens.NavigateTo(new UserProfileScreenAddress(true));

        public void ShowAchievements() =>
            Screens.NavigateTo(new AchievementsScreenAddress());

        public void ShowSubscription() =>
            commandDispatcher.Dispatch(new ShowSubscriptionCommand());

        public async Task RedirectToRidersPortal()
        {
            // Without an external browser the portal is offered as a QR dialog. The dialog's data
            // is filled in by the callback handed to the dialog command, not before dispatch.
            if (!AppConfig.CanUseExternalBrowser)
            {
                QRDialog dialog = UIRect.Create<QRDialog>();
                UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog, () =>
                    dialog.SetData(QRDialogViewModelFactory.CreateRidersPortal(sydenorUrlProvider))));
            }
            else
            {
                // Any exception, whether from fetching the authenticated URL or from opening it,
                // falls back to the public home URL, which needs no async call.
                try
                {
                    Uri url = await sydenorUrlProvider.GetAuthUrl(RidersPortalAuthUrl.Home);
                    if (this == null) return; // dirty workaround for null screen
                    UIUtils.OpenUrl(url);
                }
                catch
                {
                    UIUtils.OpenUrl(sydenorUrlProvider.GetPublicUrl(RidersPortalAuthUrl.Home.ToPublic()));
                }
            }
        }

        public void ShowAbout() =>
            Screens.Push(UIScreen.CreateScreen<AboutScreenBase, AboutScreenDesktop, AboutScreenMobile, AboutScreenAppleTv>());

        public void ShowTutorial() =>
            UIController.Instance.AppCommandDispatcher.Dispatch(new StartTutorialCommand());

        public void ShowSensors() =>
            Screens.Push(PairedDevicesScreenFactory.CreateScreen());

        public void ShowSettings() =>
            Screens.Push(UitkScreensManager.Instance.InstantiateScreen<DashboardSettingsScreen>());

        /// <summary>
        /// Downloads are shown as a collection screen addressed by fixed identifiers.
        /// </summary>
        public void ShowDownloads() =>
            Screens.NavigateTo(new CollectionDetailScreenAddress("local_Downloaded", "Route"));
    }
}
