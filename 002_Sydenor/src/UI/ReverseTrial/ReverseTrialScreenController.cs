/*
 * Drives the reverse trial screen. It resolves its services in Awake, and in Start it fills the QR
 * code and close title and handles the ridden distance. If the distance is not up to date it asks
 * to resend it; otherwise, during a ride, it sends it in the background. Subscription messages and
 * button clicks move the screen into its subscription stage, either showing success or closing.
 * One of the SetAs methods chooses the primary and secondary texts from the meters left and
 * whether the subscription is paused. These methods use the screen and unit system set in Awake.
 */
using Caliburn.Micro;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.AccountPortal;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Translation;
using Sydenor.Backend.User;
using Sydenor.Backend.User.ReverseTrial;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Subscription.Command;
using Sydenor.UI.Sys.StateMachine;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Threading;
using PeldaRia.Utils.Units;
using System;
using System.Threading.Tasks;

namespace Sydenor.UI.ReverseTrial
{
    public class ReverseTrialScreenController : AppScreenController,
                                         IHandle<UserSubscriptionUpdatedMessage>,
                                         IHandle<SubscriptionInitializedMessage>
    {
        private ReverseTrialScreenBase screen;

        private IUserSubscriptionManager userSubscriptionManager;
        private IAppCommandDispatcher commandDispatcher;
        private ReverseTrialManager reverseTrialManager;
        private IAppStateMachine stateMachine;
        private SydenorUrlProvider urlProvider;
        private UnitSystem unitSystem;

        protected override void Awake()
        {
            base.Awake();

            // Each service is required, and a missing one throws ArgumentNullException during
            // Awake.
            userSubscriptionManager = IoC.Get<IUserSubscriptionManager>() ?? throw new ArgumentNullException("userSubscriptionManager");
            commandDispatcher = UIController.Instance.AppCommandDispatcher ?? throw new ArgumentNullException("commandDispatcher");
            reverseTrialManager = IoC.Get<ReverseTrialManager>() ?? throw new ArgumentNullException("reverseTrialManager");
            stateMachine = IoC.Get<IAppStateMachine>() ?? throw new ArgumentNullException("stateMachine");
            urlProvider = IoC.Get<SydenorUrlProvider>() ?? throw new ArgumentNullException("urlProvider");
            IUserProfileManager userProfileManager = IoC.Get<IUserProfileManager>() ?? throw new ArgumentNullException("userProfileManager");

            screen = GetComponent<ReverseTrialScreenBase>();
            // The unit system is read once here, and later texts use this value.
            unitSystem = userProfileManager.GetUser().UnitSystem;
        }

        protected override void Start()
        {
            base.Start();

            // Named arguments pass only the QR URL and the close title, so the primary texts are
            // left as they are.
            screen.SetData(qrCodeUrl: GetQRCodeUrl(), close: GetCloseButtonTitle());

            // The resend dialog takes over when the distance is not up to date, and the
            // in-training send is skipped.
            if (!reverseTrialManager.IsDistanceRiddenUpToDate)
            {
                screen.ShowResendRiddenDistanceDialog();
                return;
            }

            if (stateMachine.GetCurrentState() == AppState.InTraining)
                reverseTrialManager.TrySendDistanceRiddenAsync(true).AsyncCall();
        }

        public async Task TrySendDistanceRidden()
        {
            // Success closes the screen. Failure reopens the dialog, whose retry calls this method
            // again.
            if (await reverseTrialManager.TrySendDistanceRiddenAsync(false))
                screen.Close();
            else
                screen.ShowResendRiddenDistanceDialog();
        }

        public void Handle(UserSubscriptionUpdatedMessage message)
        {
            // An invalid subscription update is ignored, and the screen stays as it is.
            if (message.CurrentUserSubscription.IsValid)
            {
                screen.LoadSubscriptionStage();
                screen.OnSubscriptionSuccess();
            }
        }

        public async void Handle(SubscriptionInitializedMessage message)
        {
            // If the user received subscription initialized event, a daily pass can be obtained.
            if (await reverseTrialManager.TryRefreshIsInDailyPassAsync())
            {
                screen.LoadSubscriptionStage();
                screen.OnSubscriptionSuccess();
            }
        }

        private string GetCloseButtonTitle()
        {
            // During a ride the close button ends the ride; otherwise it postpones.
            if (stateMachine.GetCurrentState() != AppState.InTraining)
                return I18n.Get("ReverseTrialMaybeLater");
            return I18n.Get("ReverseTrialEndTheRide");
        }

        public async void OnMyAccountButtonClick()
        {
            if (Platform.IsDesktop)
            {
                Uri authUrl;
                // A paused subscription is sent to the daily pass page, and any other subscription
                // to the plan change page.
                if (userSubscriptionManager.UserSubscription.IsPaused)
                    authUrl = await urlProvider.GetAuthUrl(AccountPortalAuthUrl.DailyPass);
                else
                    authUrl = await urlProvider.GetAuthUrl(AccountPortalAuthUrl.SubscriptionChangePlan);

                UIUtils.OpenUrl(authUrl);
                // Moves on right after opening the browser, without waiting for the user to act
                // there.
                MoveToNextStep();
            }
            else
            {
                commandDispatcher.Dispatch(new ShowSubscriptionCommand());
            }
        }

        public async void RefreshSubscriptionButtonClick()
        {
            // Get user subscription and refresh daily pass state.
            await userSubscriptionManager.GetUserSubscriptionAsync(true);
            await reverseTrialManager.TryRefreshIsInDailyPassAsync();
            MoveToNextStep();
        }

        private void MoveToNextStep()
        {
            // The screen may have been destroyed while an awaited call was pending, and in that
            // case nothing is changed.
            if (screen.IsDestroyed())
                return;

            // During a ride the screen shows its subscription stage. It also shows success when
            // the subscription is valid or a daily pass is active; otherwise the refresh button
            // stays. Outside a ride the screen closes.
            if (stateMachine.GetCurrentState() == AppState.InTraining)
            {
                screen.LoadSubscriptionStage();

                if (userSubscriptionManager.UserSubscription.IsValid || reverseTrialManager.IsInDailyPassState)
                {
                    screen.OnSubscriptionSuccess();
                }
            }
            else
            {
                screen.Close();
            }
        }

        private string GetQRCodeUrl()
        {
            // Chooses the same target as the desktop button, but as a public URL for the QR code.
            if (userSubscriptionManager.UserSubscription.IsPaused)
                return urlProvider.GetPublicUrl(AccountPortalAuthUrl.DailyPass.ToPublic()).ToString();
            else
                return urlProvider.GetPublicUrl(AccountPortalAuthUrl.SubscriptionChangePlan.ToPublic()).ToString();
        }

        public void SetAsStartUpScreen()
        {
            // Any positive MetersAvailable shows the remaining-distance texts, and zero or less
            // shows the no-distance texts.
            if (0 < reverseTrialManager.MetersAvailable)
            {
                SetAsRemainingMetersLeftScreen();
            } else
            {
                SetAsNoMetersLeftScreen();
            }
        }

        public void SetAsNoMetersLeftScreen()
        {
            // The unit word follows the user's unit system and is inserted into the title.
            string unitStr = unitSystem == UnitSystem.Metric ? I18n.Get("ReverseTrialKilometers") : I18n.Get("ReverseTrialMiles");
            string title = I18n.Get("ReverseTrialMaxKmTitle", unitStr);
            string body = I18n.Get("ReverseTrialMaxKmDesc");

            screen.SetData(title, body);

            if (userSubscriptionManager.UserSubscription.IsPaused)
            {
                body = I18n.Get("ReverseTrialPausedMaxKmDesc");
                SetSecondaryBoxAsPaused();
            }
            screen.SetData(title, body);
        }

        private void SetAsRemainingMetersLeftScreen()
        {
            // FormatDistance renders the meters in the user's unit system, and the resulting title
            // is upper-cased.
            string metersLeft = Units.FormatDistance(reverseTrialManager.MetersAvailable, unitSystem);
            string title = I18n.Get("ReverseTrialRemainingKmTitle", metersLeft).ToUpper();
            string body = I18n.Get("ReverseTrialRemainingKmDesc");

            if (userSubscriptionManager.UserSubscription.IsPaused)
            {
                body = I18n.Get("ReverseTrialPausedRemainingKmDesc");
                SetSecondaryBoxAsPaused();
            }

            screen.SetData(title, body);
        }

        public void SetAsActivityNotAllowedScreen()
        {
            string title = I18n.Get("ReverseTrialUnavailableTitle");
            string desc = I18n.Get("ReverseTrialUnavailableDesc");

            // For a paused subscription both texts are swapped, and the secondary box gets the
            // paused wording.
            if (userSubscriptionManager.UserSubscription.IsPaused)
            {
                title = I18n.Get("ReverseTrialPausedUnavailableTitle");
                desc = I18n.Get("ReverseTrialPausedUnavailableDesc");
                SetSecondaryBoxAsPaused();
            }

            screen.SetData(title, desc);
        }

        private void SetSecondaryBoxAsPaused()
        {
            string title = I18n.Get("ReverseTrialPausedSecTitle");
            string desc = I18n.Get("ReverseTrialPausedSecDesc");
            screen.SetSecondaryData(title, desc);
        }
    }
}
