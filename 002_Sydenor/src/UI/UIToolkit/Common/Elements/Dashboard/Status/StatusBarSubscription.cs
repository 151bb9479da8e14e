/*
 * Drives a status-bar button that is hidden by default. It appears when the user's subscription is
 * expired, paused or unavailable, and clicking it dispatches a command to show the subscription
 * screen. The state is fetched asynchronously when the item is built. If that fetch fails, the
 * manager's current UserSubscription is used instead. Later UserSubscriptionUpdatedMessage
 * notifications update the button again.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.UI.Subscription.Command;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status
{
    public class StatusBarSubscription : StatusBarItem, IHandle<UserSubscriptionUpdatedMessage>
    {
        private readonly IUserSubscriptionManager userSubscriptionManager;
        private readonly Button button;

        public StatusBarSubscription(VisualElement root) : base(root)
        {
            userSubscriptionManager = IoC.Get<IUserSubscriptionManager>();
            button = root.AssertQ<Button>();
            button.Clicked(() => UIController.Instance.AppCommandDispatcher.Dispatch(new ShowSubscriptionCommand()));

            NavigableElements = new List<VisualElement>() { button };
            SetDisplay(false);
            // Not awaited. The constructor returns with the button hidden, and the result applies
            // when the task finishes.
            CheckAndSetSubscriptionAsync().AsyncCall();
        }

        private void SetSubscriptionButton(UserSubscription userSubscription)
        {
            // A null subscription leaves the current visibility and text untouched.
            if (userSubscription == null) return;

            bool btnVisible = userSubscription.IsExpired || userSubscription.IsPaused || !userSubscription.HasAvailableSubscription;
            SetDisplay(btnVisible);
            if (btnVisible)
            {
                // Paused takes precedence and shows the resume text. Expired or unavailable
                // subscriptions show the upgrade text.
                button.text = (userSubscription.IsPaused ? I18n.Get("ResumeSubscriptionButton") : I18n.Dashboard.Get("subscriptionButtonUpgradeText")).ToUpper();
            }
        }

        private async System.Threading.Tasks.Task CheckAndSetSubscriptionAsync()
        {
            try
            {
                var userSubscription = await userSubscriptionManager.GetUserSubscriptionAsync(false);
                // A null panel means the element is no longer attached, so a late result is
                // discarded instead of updating a detached button.
                if (Root.panel == null) return;
                SetSubscriptionButton(userSubscription);
            }
            catch (Exception e)
            {
                // The same detached check applies after a failure, before the warning is logged
                // and the cached subscription is used.
                if (Root.panel == null) return;
                Log.Warn(e, "Failed to get subscription info from manager");
                SetSubscriptionButton(userSubscriptionManager.UserSubscription);
            }
        }

        void IHandle<UserSubscriptionUpdatedMessage>.Handle(UserSubscriptionUpdatedMessage message)
        {
            if (message.CurrentUserSubscription == null) return;
            SetSubscriptionButton(message.CurrentUserSubscription);
        }
    }
}
