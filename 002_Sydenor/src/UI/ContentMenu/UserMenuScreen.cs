/*
 * User menu screen. Awake attaches a UserMenuController. Initialize fills the extended panel with
 * the username and email, logout and quit top buttons, and a column of primary buttons whose
 * clicks call controller methods. The weekly goals and what's new buttons start hidden;
 * SetWeeklyGoalsButton and SetWhatsNewButton toggle them and flag layout and navigation for a
 * refresh. Each enable that happens after the buttons exist starts a weekly goals check on the
 * controller. SetAddress accepts only a UserMenuScreenAddress, stores it and selects the matching
 * content menu button.
 */
using System;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.ContentMenu.Buttons;
using PeldaRia.Utils.Threading;
using UnityEngine;
using Resources = UnityEngine.Resources;

namespace Sydenor.UI.ContentMenu
{
    public class UserMenuScreen : ExtendedMenuScreen, IAddressableScreen
    {
        private SimpleButton weeklyGoalsButton;
        private SimpleButton whatsNewButton;
        
        private UserMenuController Controller
        {
            get;
            set;
        }

        public SimpleButton UserProfileButton
        {
            get; private set;
        }

        protected override void Awake()
        {
            base.Awake();
            // Unity runs Awake before OnEnable, so Controller is already set when OnEnable uses
            // it.
            Controller = AddComponent<UserMenuController>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // weeklyGoalsButton stays null until Initialize has built the buttons, so an earlier
            // enable skips the check.
            if (weeklyGoalsButton != null)
            {
                // The returned task goes to AsyncCall instead of being awaited, so OnEnable does
                // not wait for the check.
                Controller.CheckWeeklyGoals().AsyncCall();
            }
        }

        public void SetAddress(IScreenAddress address)
        {
            if (address is UserMenuScreenAddress)
            {
                Address = address;
                ContentMenuView.SelectButton(address);
                // A new selection can change which button is highlighted, so the screen is laid
                // out again.
                NeedsLayoutChildren = true;
            }
            else
            {
                // Any other address type, including null, is rejected here.
                throw new ArgumentOutOfRangeException("address", "For " + GetType().Name + " is expected address of UserMenuScreenAddress");
            }
        }

        /// <summary>
        /// Passing true hides the entry. The layout flag closes the gap, and the navigation flag
        /// rebuilds the navigation with the changed set of buttons.
        /// </summary>
        public void SetWhatsNewButton(bool hide)
        {
            whatsNewButton.Active = !hide;
            
            NeedsLayoutChildren = true;
            NeedsUpdateNavigation = true;
        }

        /// <summary>
        /// Same pattern as SetWhatsNewButton, for the weekly goals entry.
        /// </summary>
        public void SetWeeklyGoalsButton(bool hide)
        {
            weeklyGoalsButton.Active = !hide;
            
            NeedsLayoutChildren = true;
            NeedsUpdateNavigation = true;
        }

        protected override void Initialize()
        {
            base.Initialize();

            ExtendedPanelView.SetTitle(Controller.GetUsername());
            ExtendedPanelView.SetSubtitle(Controller.GetEmail());
            ExtendedPanelView.AddTopButton(I18n.Get("UserMenuLogoutLabel"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-user-logout"), Controller.Logout, "Logout");
            ExtendedPanelView.AddTopButton(I18n.Get("UserMenuQuitAppLabel"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-exit"), Controller.Quit, "Quit");

            // Only this button is exposed publicly; the other primary buttons are not kept, apart
            // from the two fields below.
            UserProfileButton = ExtendedPanelView.AddPrimaryButton(I18n.Get("UserMenuProfileLabel"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-user-profile"), Controller.ShowProfile);
            ExtendedPanelView.AddPrimaryButton(I18n.Get("UserMenuRidersPortal"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-sydenor"), Controller.RedirectToRidersPortal, true);
            ExtendedPanelView.AddPrimaryButton(I18n.Get("UserMenuSubscriptionLabel"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-subscription"), Controller.ShowSubscription);
            ExtendedPanelView.AddPrimaryButton(I18n.Get("UserMenuFriendsLabel"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-group"), Controller.ShowFriendsScreen);
            ExtendedPanelView.AddPrimaryButton(I18n.Get("UserMenuCustomizationLabel"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-bicycle-standby"), Controller.ShowCustomizationScreen);
            ExtendedPanelView.AddPrimaryButton(I18n.Get("AchievementsHeaderTitle"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-achievement"), Controller.ShowAchievements);
            weeklyGoalsButton = ExtendedPanelView.AddPrimaryButton(I18n.Get("WeeklyGoalsTitle"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-weekly-goals"), Controller.ShowWeeklyGoals);
            // Stays hidden until SetWeeklyGoalsButton(false) shows it.
            weeklyGoalsButton.Active = false;
            ExtendedPanelView.AddPrimaryButton(I18n.Get("UserStatisticsTitle"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-stopwatch"), Controller.ShowStatistics);
            ExtendedPanelView.AddPrimaryButton(I18n.Get("MoreMenuSensorsLabel"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-ride-trainer"), Controller.ShowSensors);
            ExtendedPanelView.AddPrimaryButton(I18n.Get("MoreMenuSettingsLabel"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-settings"), Controller.ShowSettings);
            ExtendedPanelView.AddPrimaryButton(I18n.Get("MoreMenuDownloadsLabel"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-download-outline"), Controller.ShowDownloads);
            whatsNewButton = ExtendedPanelView.AddPrimaryButton(I18n.Get("UserMenuWhatsNewLabel"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-whats-new"), Controller.ShowNews);
            // Stays hidden until SetWhatsNewButton(false) shows it.
            whatsNewButton.Active = false;
            ExtendedPanelView.AddPrimaryButton(I18n.Get("MoreMenuStartTutorialLabel"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-tutorial"), Controller.ShowTutorial);
            ExtendedPanelView.AddPrimaryButton(I18n.Get("MoreMenuAboutLabel"), Resources.Load<Sprite>("Images/Design3/MainScreen/ContentMenu/icon-info-outline"), Controller.ShowAbout);

            // Set once after every button is added, so layout and navigation are built from the
            // final button list.
            NeedsLayoutChildren = true;
            NeedsUpdateNavigation = true;
        }
    }
}
