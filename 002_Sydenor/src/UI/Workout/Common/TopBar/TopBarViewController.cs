/*
 * Supplies the top bar with data and routes its clicks. Awake finds the TopBarView on the same
 * object and resolves the profile, subscription, career and coins managers through IoC. Start
 * pushes the avatar and coin balance, the career level and a layout, and starts an asynchronous
 * subscription lookup. After that, the IHandle implementations react to career, coin and
 * subscription messages by calling the matching view methods, and ShowSubscription and
 * ShowUserProfileScreen serve as the view's click handlers.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Coins;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Subscription.Command;
using Sydenor.UI.UserProfile;
using PeldaRia.UI.Controller;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    /// <summary>Handles actions with top bar view.</summary>
    public class TopBarViewController : ViewController, IHandle<CareerInfoRefreshedMessage>,
        IHandle<UserSubscriptionUpdatedMessage>, IHandle<SubscriptionWebPageLoadingStateMessage>, IHandle<CareerLevelsRefreshedMessage>, IHandle<CoinsUpdatedMessage>
    {
        private TopBarView view;
        private IUserProfileManager userProfileManager;
        private IUserSubscriptionManager userSubscriptionManager;
        private CareerManager careerManager;
        private ICoinsManager coinsManager;
        private IAppCommandDispatcher commandDispatcher;
        
        /// <inheritdoc/>
        protected override void Awake()
        {
            base.Awake();

            view = GetComponent<TopBarView>();
            userProfileManager = IoC.Get<IUserProfileManager>();
            userSubscriptionManager = IoC.Get<IUserSubscriptionManager>();
            careerManager = IoC.Get<CareerManager>();
            coinsManager = IoC.Get<ICoinsManager>();
            commandDispatcher = UIController.Instance.AppCommandDispatcher;
        }

        /// <inheritdoc/>
        protected override void Start()
        {
            base.Start();

            Backend.User.Model.IUserProfile user = userProfileManager.GetUser();
            
            view.SetUser(user.ProfileImageUrl, coinsManager.GetBalance());
            UpdateCareer();
            // Not awaited: Start continues while the lookup runs, and the button is set whenever
            // the lookup completes.
            CheckAndSetSubscriptionAsync().AsyncCall();
            // Forces a layout so the bar is arranged before the asynchronous subscription result
            // arrives.
            view.NeedsLayoutChildren = true;
            view.LayoutChildrenIfNeeded();
        }

        private async Task CheckAndSetSubscriptionAsync()
        {
            try
            {
                var userSubscription = await userSubscriptionManager.GetUserSubscriptionAsync(false);
                view.SetSubscriptionButton(userSubscription);
            }
            catch (Exception e)
            {
                // On failure the manager's current UserSubscription is used instead; if that is
                // null, the view leaves the button unchanged.
                log.Warn(e, "Failed to get subscription info from manager");
                view.SetSubscriptionButton(userSubscriptionManager.UserSubscription);
            }
        }

        /// <summary>
        /// Opens subscription screen with relevant actions and appearance.
        /// </summary>
        public void ShowSubscription()
        {
            commandDispatcher.Dispatch(new ShowSubscriptionCommand());
        }

        /// <summary>
        /// Opens sidebar with user profile data.
        /// </summary>
        public void ShowUserProfileScreen()
        {
            ProfileScreenBase profileScreenBase = Screens.GetScreen<ProfileScreenBase>();
            // If a profile screen is already on the stack, nothing is pushed, so repeated clicks
            // do not open a second one.
            if (profileScreenBase != null)
            {
                return;
            }
            // Otherwise the stack is reduced to its first screen before the profile is pushed on
            // top.
            Screens.PopToFirst();
            Screens.Push(new Backend.ContentProvider.BasicScreenAddress(Backend.ContentProvider.ScreenType.UserProfile));
        }

        /// <summary>
        /// Updates career items.
        /// </summary>
        public void UpdateCareer()
        {
            var level = careerManager.GetCurrentMainLevel();
            var value = GetCurrentCareerLevel();
            // Null-conditional access passes a null URL when there is no main level or no badge,
            // which hides the career items in the view.
            view.SetCareer(level?.BadgeData?.Url, value);
        }

        private int GetCurrentCareerLevel()
        {
            careerManager.GetCurrentLevel(out int current);

            // -1 means no current level and is passed through; any other value is shifted by one,
            // so 0 is shown as 1.
            return current != -1 ? current + 1 : -1;
        }

        void IHandle<CareerInfoRefreshedMessage>.Handle(CareerInfoRefreshedMessage message)
        {
            UpdateCareer();
        }

        void IHandle<CareerLevelsRefreshedMessage>.Handle(CareerLevelsRefreshedMessage message)
        {
            UpdateCareer();
        }

        /// <summary>
        /// Public hook that runs the same refresh as the career messages.
        /// </summary>
        public void UpdateCareerTest()
        {
            UpdateCareer();
        }

        void IHandle<CoinsUpdatedMessage>.Handle(CoinsUpdatedMessage message)
        {
            // The view animates the change to the new balance.
            view.UpdateCoins(message.NewAmount);
        }

        void IHandle<UserSubscriptionUpdatedMessage>.Handle(UserSubscriptionUpdatedMessage message)
        {
            // Ignores messages that arrive after destruction or that carry no subscription.
            if (IsDestroyed || message.CurrentUserSubscription == null)
            {
                return;
            }
            
            view.SetSubscriptionButton(message.CurrentUserSubscription);
        }

        void IHandle<SubscriptionWebPageLoadingStateMessage>.Handle(SubscriptionWebPageLoadingStateMessage message)
        {
            // Shows the loading text and disables the button while the subscription web page
            // loads.
            view.ToggleSubscriptionButtonLoading(message.IsLoading);
        }
    }
}
