/*
 * Drives the signed-in part of the UI. TrySetUser resolves user-scoped services, registers user
 * command processors and builds a startup coordinator; UnsetUser tears these down. Update must be
 * called repeatedly: it feeds the startup coordinator until IsFinished, then, only while the app
 * is Idle, handles pending deep links, notification pop-ups, global challenge rewards and the
 * rating dialog in that order. Screen address changes become recommendation interactions while a
 * user is set. userInfo acts as the "user is set" flag that every entry point checks before
 * touching the user-scoped fields.
 */
using System;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.GlobalChallenge;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Network;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent;
using Sydenor.Backend.Notification;
using Sydenor.Backend.Onboarding;
using Sydenor.Backend.Ratebox;
using Sydenor.Backend.Recommendation;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Tos;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Tutorial;
using Sydenor.Backend.TrainingCalendar;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.ReverseTrial;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Workout.Content;
using Sydenor.UI.CompletionScreen;
using Sydenor.UI.Common.Dialog.Marketing;
using Sydenor.UI.Common.Dialog.Marketing.Command;
using Sydenor.UI.Common.Dialog.Rating;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Notification.PopUp;
using Sydenor.UI.Sys.StateMachine;
using Sydenor.UI.Sys.UserDeepLink;
using Sydenor.UI.Tutorial;
using Sydenor.UI.UIToolkit.Toasts;
using Sydenor.UI.Training.Command;
using Sydenor.UI.Workout.Command;
using PeldaRia.Analytics;
using PeldaRia.Configurations;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Sys.User
{
    public class UserUIController : IDisposable
    {
        private static readonly ILogger Log = global::PeldaRia.Logging.SydenorLogger.GetLogger();

        private readonly ScreenStack screenStack;
        private readonly IAppCommandDispatcher commandDispatcher;
        private readonly Backend.Updater.AppVersionManager updater;
        private readonly UserContainer userContainer;
        private readonly UserCommandProcessorRegistrator commandProcessorRegistrator;
        private readonly IEventAggregator messenger;
        private readonly IAppStateMachine stateMachine;
        private readonly IFeatureFlagManager featureFlagManager;

        /// <summary>
        /// Null between construction or UnsetUser and the next TrySetUser. Update and UnsetUser
        /// return early on null, and the other user-scoped fields below are only valid while this
        /// is set.
        /// </summary>
        private IUserProfile userInfo = null;
        private IUserSettingsManager userSettingsManager;
        private IUserProfileManager userProfileManager;
        private CompAppHub compAppHub;
        private ServerEventHub serverEventHub;
        private RecommendationManager recommendationManager;
        private RateboxManager rateboxManager;
        private RateboxActivityUploadObserver rateboxActivityUploadObserver;
        private INotificationPopUpController notificationPopUpController;
        private INotificationManager notificationManager;
        private GlobalChallengeController globalChallengeController;
        private UserDeepLinkManager userDeepLinkManager;
        private UserUIStartupCoordinator userUiStartupCoordinator;

        public UserUIController(
            ScreenStack screenStack,
            IAppCommandDispatcher commandDispatcher,
            UserContainer userContainer,
            IBuildConfig buildConfig,
            Backend.Updater.AppVersionManager updater,
            IEventAggregator messenger)
        {
            this.screenStack = screenStack;
            this.commandDispatcher = commandDispatcher;
            this.userContainer = userContainer;
            this.updater = updater;
            this.messenger = messenger;
            // Registers with the messenger for delivery on the UI thread; Dispose undoes this.
            messenger.SubscribeBeginOnUIThread(this);

            // These three are resolved from the global IoC container, not the user container. A
            // null result throws with the field's name.
            userProfileManager = IoC.Get<IUserProfileManager>() 
                ?? throw new ArgumentNullException(nameof(userProfileManager));
            stateMachine = IoC.Get<IAppStateMachine>() 
                ?? throw new ArgumentNullException(nameof(stateMachine));
            featureFlagManager = IoC.Get<IFeatureFlagManager>()
                ?? throw new ArgumentNullException(nameof(featureFlagManager));

            var trainingAnalyticsManager = IoC.Get<ITrainingAnalyticsManager>();
            var analyticEventManager = IoC.Get<IAnalyticEventManager>();
            var sydenorUrlProvider = IoC.Get<Backend.Http.UrlProvider.SydenorUrlProvider>();
            var loggingManager = IoC.Get<Backend.Logging.ILoggingManager>();
            var videoManager = IoC.Get<RouteVideoManager>();
            var serverDateTimeProvider = IoC.Get<Backend.Utils.DateTimeHelper.IServerDateTimeProvider>();

            // Created once here with app-wide services, and reused across users; only its Register
            // and Unregister calls follow the user's lifetime.
            this.commandProcessorRegistrator = new UserCommandProcessorRegistrator(
                videoManager,
                commandDispatcher,
                stateMachine,
                userContainer,
                buildConfig,
                messenger,
                trainingAnalyticsManager,
                analyticEventManager,
                sydenorUrlProvider,
                loggingManager,
                featureFlagManager,
                serverDateTimeProvider);

            // AddInteraction runs on every address change but returns early while
            // recommendationManager is null, that is, before TrySetUser and after UnsetUser.
            screenStack.AddressUpdated += AddInteraction;
        }

        /// <summary>
        /// On a second call while a user is already set, only the profile reference is replaced:
        /// services, command processors, the deep link manager and the startup coordinator from the
        /// first call stay as they are. A full switch needs UnsetUser first.
        /// </summary>
        public void TrySetUser(IUserProfile userProfile)
        {
            if (userInfo != null)
            {
                userInfo = userProfile;
                return;
            }

            userInfo = userProfile;
            userSettingsManager = userContainer.Get<IUserSettingsManager>();
            compAppHub = userContainer.Get<CompAppHub>();
            serverEventHub = userContainer.Get<ServerEventHub>();

            // Taken from the global IoC container, unlike its neighbours, and passed only to the
            // startup coordinator.
            var deviceSetManager = IoC.Get<DeviceSetManager>();
            recommendationManager = userContainer.Get<RecommendationManager>();
            rateboxManager = userContainer.Get<RateboxManager>();
            // The observer subscribes itself on creation, so it must be disposed in UnsetUser or
            // Dispose.
            rateboxActivityUploadObserver = new RateboxActivityUploadObserver(messenger, rateboxManager);

            notificationPopUpController = userContainer.Get<INotificationPopUpController>();
            // Only logged; with a null controller later pop-up checks in Update show nothing.
            if (notificationPopUpController == null)
            {
                Log.Warn("Falied to get instance of {" + $"{nameof(INotificationPopUpController)}" + "} " +
                         "from IoC container. Pop ups will not be displayed",
                         typeof(INotificationPopUpController));
            }
            notificationManager = userContainer.Get<INotificationManager>();
            globalChallengeController = userContainer.Get<GlobalChallengeController>();

            // Processors are registered before the deep link manager is built around the same
            // dispatcher.
            commandProcessorRegistrator.RegisterUserCommandProcessors();
            var userDeepLinkManagerFactory = userContainer.Get<UserDeepLinkManagerFactory>();
            userDeepLinkManager = userDeepLinkManagerFactory.Create(commandDispatcher);

            var tosManager = userContainer.Get<TosManager>();
            var reverseTrialManager = userContainer.Get<ReverseTrialManager>();
            var onboardingManager = userContainer.Get<IOnboardingManager>();
            // Built directly rather than resolved, from the dispatcher, the user's settings and
            // the onboarding manager.
            var tutorialManager = new TutorialManager(commandDispatcher, userSettingsManager, onboardingManager);
            var trainingCalendarManager = userContainer.Get<TrainingCalendarManager>();
            var rideTutorialManager = IoC.Get<IRideTutorialManager>();

            Scaler.ReloadScaling();

            // This must exist before ShowStartupDashboardViews or Update is called with a user
            // set, since both dereference it without a null check.
            userUiStartupCoordinator = new UserUIStartupCoordinator(
                commandDispatcher,
                screenStack,
                userSettingsManager,
                stateMachine,
                updater,
                tutorialManager,
                deviceSetManager,
                tosManager,
                reverseTrialManager,
                userProfileManager,
                globalChallengeController,
                trainingCalendarManager,
                rateboxManager,
                rideTutorialManager,
                featureFlagManager);
        }

        /// <summary>
        /// Does nothing if no user is set. Otherwise it unregisters the processors, disposes the
        /// deep link manager and rating observer, and lets the coordinator finish its tutorial
        /// before being dropped. Nulling the hubs and the recommendation manager turns
        /// OnApplicationPause and AddInteraction into no-ops.
        /// </summary>
        public void UnsetUser()
        {
            if (userInfo == null)
            {
                return;
            }

            userInfo = null;
            commandProcessorRegistrator.UnregisterUserCommandProcessors();

            userDeepLinkManager.Dispose();
            userDeepLinkManager = null;
            compAppHub = null;
            serverEventHub = null;
            recommendationManager = null;
            userUiStartupCoordinator.FinishTutorial();
            userUiStartupCoordinator = null;
            rateboxManager = null;
            rateboxActivityUploadObserver.Dispose();
            rateboxActivityUploadObserver = null;
            notificationPopUpController = null;
            globalChallengeController = null;
        }

        /// <summary>
        /// The coordinator's async start is launched without awaiting. It requires TrySetUser to
        /// have run, otherwise the coordinator is null.
        /// </summary>
        public void ShowStartupDashboardViews()
        {
            userUiStartupCoordinator.StartAsync().AsyncCall();
        }

        /// <summary>
        /// Before the coordinator reports IsFinished, each call only advances startup with the
        /// current state, and pending actions wait. Afterwards, only the periodic path runs.
        /// </summary>
        public void Update()
        {
            if (userInfo == null)
            {
                return;
            }

            AppState currentState = stateMachine.GetCurrentState();

            if (!userUiStartupCoordinator.IsFinished)
            {
                userUiStartupCoordinator.Update(currentState);
            }
            else
            {
                PeriodicallyProcessPendingActions(currentState);
            }
        }

        /// <summary>
        /// Null-conditional calls allow disposal when no user was ever set or after UnsetUser
        /// already cleared these fields.
        /// </summary>
        public void Dispose()
        {
            userDeepLinkManager?.Dispose();
            rateboxActivityUploadObserver?.Dispose();
            messenger.Unsubscribe(this);
        }

        /// <summary>
        /// The hubs exist only while a user is set, so pause events outside that window are
        /// ignored.
        /// </summary>
        public void OnApplicationPause(bool isPaused)
        {
            compAppHub?.OnApplicationPause(isPaused);
            serverEventHub?.OnApplicationPause(isPaused);
        }

        /// <summary>
        /// Outside Idle any pending deep link is dropped rather than held for later.
        /// </summary>
        private void PeriodicallyProcessPendingActions(AppState currentState)
        {
            if (currentState != AppState.Idle)
            {
                TryDiscardPendingDeepLink();
                return;
            }

            // Later steps re-read the state themselves, so if an earlier step moves the app out of
            // Idle, the remaining ones return and wait for a later Update.
            userDeepLinkManager.TryProcessPendingDeeplink();
            TryDisplayNotificationPopUp();
            TryDisplayGlobalChallengeReward();
            TryDisplayRatebox();
        }

        /// <summary>
        /// Reached on every Idle Update. DisallowShow is called before the dialog opens, so the
        /// manager is marked before any later CanShow check.
        /// </summary>
        private void TryDisplayRatebox()
        {
            if (stateMachine.GetCurrentState() != AppState.Idle)
            {
                return;
            }
            if (!rateboxManager.CanShow())
            {
                return;
            }

            rateboxManager.DisallowShow();
            RatingDialogFactory.ShowRatingStarsDialog();
        }

        /// <summary>
        /// At most one pop-up per call. A null controller or an empty queue shows nothing. Pop-ups
        /// that ask for a completion screen are pushed as a screen; all others go through a
        /// marketing dialog command.
        /// </summary>
        private void TryDisplayNotificationPopUp()
        {
            if (stateMachine.GetCurrentState() != AppState.Idle)
            {
                return;
            }

            PopUpViewModel notification = notificationPopUpController?.GetNextPopUp();
            if (notification == null)
            {
                return;
            }

            if (notification.ShouldUseCompletionScreen())
            {
                Screens.Push(CompletionScreenFactory.Create(notification));
            }
            else
            {
                MarketingDialogBase marketingDialog = MarketingDialogFactory.Create();
                marketingDialog.SetPopUpData(notification);
                commandDispatcher.Dispatch(new ShowMarketingDialogCommand(marketingDialog, null));
            }

            // Marking as seen follows either display path.
            TrySetNotificationAsSeen(notification.NotificationId);
        }

        /// <summary>
        /// Shows at most one reward per call; further rewards come on later Idle updates.
        /// </summary>
        private void TryDisplayGlobalChallengeReward()
        {
            if (stateMachine.GetCurrentState() != AppState.Idle)
            {
                return;
            }

            GlobalChallengeRewardViewModel rewardData = globalChallengeController.GetNextRewardData();
            if (rewardData == null)
            {
                return;
            }

            Screens.Push(CompletionScreenFactory.CreateGlobalChallenge(rewardData));
        }

        /// <summary>
        /// A null or empty id is skipped. The seen-state request is started without awaiting, so
        /// the info line is written once the request is launched.
        /// </summary>
        private void TrySetNotificationAsSeen(string notificationId)
        {
            if (string.IsNullOrEmpty(notificationId))
            {
                return;
            }

            try
            {
                notificationManager.SetNotificationsAsSeenAsync(new[] { notificationId }).AsyncCall();
                Log.Info("Notification seen state setting after pop-up displayed succeeded [NotificationId: {ID}]", notificationId);
            }
            catch (Exception exp)
            {
                Log.Warn(exp, "Notification seen state setting after pop-up displayed failed [NotificationId: {ID}]", notificationId);
            }
        }

        /// <summary>
        /// The error toast appears only when the manager reports that it actually discarded a
        /// pending link.
        /// </summary>
        private void TryDiscardPendingDeepLink()
        {
            if (userDeepLinkManager.TryDiscardPendingDeepLink())
            {
                new Toast(I18n.Get("DeepLinkCantBeProcessedMessage"), ToastStyle.Error).Show();
            }
        }

        /// <summary>
        /// Only route and workout detail addresses produce an interaction, and any other address is
        /// ignored. The workout case also passes the address's RecommendationId. Each request is
        /// started without awaiting.
        /// </summary>
        private void AddInteraction()
        {
            if (recommendationManager == null)
            {
                return;
            }

            var screenAddress = screenStack.CurrentAddress;
            if (screenAddress is RouteDetailScreenAddress routeAddress)
            {
                recommendationManager
                    .AddDetailViewInteraction(
                        RecommendationUtils.GetRecombeeItemId(routeAddress.RouteId, Backend.Common.Enums.EntityType.Route))
                    .AsyncCall();
            }
            else if (screenAddress is WorkoutDetailScreenAddress workoutAddress)
            {
                recommendationManager
                    .AddDetailViewInteraction(
                        RecommendationUtils.GetRecombeeItemId(workoutAddress.WorkoutId, Backend.Common.Enums.EntityType.Workout),
                        workoutAddress.RecommendationId)
                    .AsyncCall();
            }
        }
    }
}
