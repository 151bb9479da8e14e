/*
 * Handles ShowSubscriptionCommand. It first records a "buy_now_clicked" analytics event. On
 * desktop it opens the account portal in a browser; on other platforms it shows a subscription
 * info dialog. The browser path fetches an authenticated URL and brackets the fetch with
 * SubscriptionWebPageLoadingStateMessage true and false, so listeners can show a loading state.
 * Paused subscriptions are sent to the account page and the others to the change-plan page.
 */
#nullable enable

using System;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.AccountPortal;
using Sydenor.Backend.User.Subscription;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Sys.AppCommand;
using PeldaRia.Analytics;
using PeldaRia.Configurations;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Subscription.Command
{
    public class ShowSubscriptionCommandProcessor : AppCommandProcessorBase<ShowSubscriptionCommand>
    {
        private readonly IAnalyticEventManager analyticEventManager;
        private readonly IUserSubscriptionManager userSubscriptionManager;
        private readonly SydenorUrlProvider urlProvider;
        private readonly Caliburn.Micro.IEventAggregator messenger;

        public ShowSubscriptionCommandProcessor(
            IBuildConfig buildConfig,
            IAnalyticEventManager analyticEventManager,
            IUserSubscriptionManager userSubscriptionManager,
            SydenorUrlProvider urlProvider,
            Caliburn.Micro.IEventAggregator messenger)
        {
            this.analyticEventManager = analyticEventManager;
            this.userSubscriptionManager = userSubscriptionManager;
            this.urlProvider = urlProvider;
            this.messenger = messenger;
        }

        public override void Process(ShowSubscriptionCommand command)
        {
            // The event is started before branching, and Process moves on without waiting for it
            // to finish.
            analyticEventManager.CreateEventDataCollector("buy_now_clicked")
                .SendAsync()
                .AsyncCall();

            if (Platform.IsDesktop)
            {
                // ShowSubscriptionWebPage is async void, so Process returns before the page opens.
                ShowSubscriptionWebPage();
            }
            else
            {
                DialogExtension.ShowDialog(SubscriptionDialogFactory.CreateSubscriptionInfoDialog());
            }
        }

        private async void ShowSubscriptionWebPage()
        {
            // The loading state is announced on the UI thread before the authenticated URL is
            // requested.
            messenger.PublishOnUIThread(new SubscriptionWebPageLoadingStateMessage(true));

            try
            {
                // A paused subscription opens the account page; any other subscription opens the
                // change-plan page.
                UIUtils.OpenUrl(await urlProvider.GetAuthUrl(
                    userSubscriptionManager.UserSubscription.IsPaused
                        ? AccountPortalAuthUrl.Account
                        : AccountPortalAuthUrl.SubscriptionChangePlan));
            }
            catch
            {
                // Else: use the public page.
                UIUtils.OpenUrl(urlProvider.GetPublicUrl(AccountPortalAuthUrl.SubscriptionChangePlan.ToPublic()));
            }

            // Runs after either the authenticated page or the fallback page has been opened,
            // ending the loading state.
            messenger.PublishOnUIThread(new SubscriptionWebPageLoadingStateMessage(false));
        }
    }
}
