/*
 * Builds and registers the command processors that exist only while a user is signed in, and
 * removes them again. The constructor takes the app-wide services, and
 * RegisterUserCommandProcessors resolves the user-scoped ones from the UserContainer at call time.
 * That call must therefore come after the container holds the user's services; UserUIController
 * makes it from TrySetUser. Each processor is created fresh and handed to the dispatcher's
 * user-processor registration, and UnregisterUserCommandProcessors clears that whole group in a
 * single dispatcher call. It does not touch the processors one by one.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.LoadingScreens;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Network;
using Sydenor.Backend.Network.SignalR;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Tutorial;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.UserStatus;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Workout;
using Sydenor.UI.Challenge.Command;
using Sydenor.UI.Common.Command;
using Sydenor.UI.Common.Dialog.Marketing.Command;
using Sydenor.UI.Subscription.Command;
using Sydenor.UI.Sys.StateMachine;
using Sydenor.UI.Sys.Video.Command;
using Sydenor.UI.Training.Command;
using Sydenor.UI.Training.Settings;
using Sydenor.UI.Training.Shifting;
using Sydenor.UI.Tutorial.NewUserTutorial.Command;
using Sydenor.UI.Workout.Command;
using PeldaRia.Analytics;
using PeldaRia.Configurations;

namespace Sydenor.UI.Sys.User
{
    /// <summary>
    /// Holds only app-wide dependencies; nothing user-specific is stored in fields, so the same
    /// instance can register processors again for the next user.
    /// </summary>
    public class UserCommandProcessorRegistrator
    {
        private readonly IAppCommandDispatcher commandDispatcher;
        private readonly IAppStateMachine stateMachine;
        private readonly UserContainer userContainer;
        private readonly IBuildConfig buildConfig;
        private readonly IEventAggregator messenger;
        private readonly ITrainingAnalyticsManager trainingAnalyticsManager;
        private readonly IAnalyticEventManager analyticEventManager;
        private readonly SydenorUrlProvider sydenorUrlProvider;
        private readonly ILoggingManager loggingManager;
        private readonly RouteVideoManager videoManager;
        private readonly IFeatureFlagManager featureFlagManager;
        private readonly IServerDateTimeProvider serverDateTimeProvider;

        /// <summary>
        /// Every one of the twelve arguments is checked, and a null one throws
        /// ArgumentNullException naming it. This fails at construction instead of later when a
        /// processor first runs.
        /// </summary>
        public UserCommandProcessorRegistrator(
            RouteVideoManager videoManager,
            IAppCommandDispatcher commandDispatcher,
            IAppStateMachine stateMachine,
            UserContainer userContainer,
            IBuildConfig buildConfig,
            IEventAggregator messenger,
            ITrainingAnalyticsManager trainingAnalyticsManager,
            IAnalyticEventManager analyticEventManager,
            SydenorUrlProvider sydenorUrlProvider,
            ILoggingManager loggingManager,
            IFeatureFlagManager featureFlagManager,
            IServerDateTimeProvider serverDateTimeProvider)
        {
            this.commandDispatcher = commandDispatcher 
                ?? throw new ArgumentNullException(nameof(commandDispatcher));
            this.stateMachine = stateMachine 
                ?? throw new ArgumentNullException(nameof(stateMachine));
            this.userContainer = userContainer 
                ?? throw new ArgumentNullException(nameof(userContainer));
            this.buildConfig = buildConfig 
                ?? throw new ArgumentNullException(nameof(buildConfig));
            this.messenger = messenger
                ?? throw new ArgumentNullException(nameof(messenger));
            this.trainingAnalyticsManager = trainingAnalyticsManager 
                ?? throw new ArgumentNullException(nameof(trainingAnalyticsManager));
            this.analyticEventManager = analyticEventManager 
                ?? throw new ArgumentNullException(nameof(analyticEventManager));
            this.sydenorUrlProvider = sydenorUrlProvider 
                ?? throw new ArgumentNullException(nameof(sydenorUrlProvider));
            this.loggingManager = loggingManager
                  ?? throw new ArgumentNullException(nameof(loggingManager));
            this.videoManager = videoManager
                ?? throw new ArgumentNullException(nameof(videoManager));
            this.featureFlagManager = featureFlagManager
                ?? throw new ArgumentNullException(nameof(featureFlagManager));
            this.serverDateTimeProvider = serverDateTimeProvider
                ?? throw new ArgumentNullException(nameof(serverDateTimeProvider));
        }

        /// <summary>
        /// Eleven processors are registered, in the order shown. Each userContainer.Get call
        /// happens here, so a container that lacks a requested service surfaces at registration
        /// time. Calling this twice without UnregisterUserCommandProcessors in between registers a
        /// second set of new processor objects with the dispatcher.
        /// </summary>
        public void RegisterUserCommandProcessors()
        {
            // Resolved once and passed to both the remove-from-collection and
            // select-route-for-workout processors, so those two get the same object.
            var workoutManager = userContainer.Get<IWorkoutManager>();

            // Mixes app-wide services kept in fields (dispatcher, state machine, analytics,
            // logging, video, feature flags, server time, URLs) with user-scoped managers fetched
            // from the container. Argument order must match the processor's constructor.
            var startTrainingProcessor = new StartTrainingCommandProcessor(
                commandDispatcher,
                stateMachine,
                userContainer.Get<ITrainingScreenSettingsFactory>(),
                trainingAnalyticsManager,
                userContainer.Get<DeviceSetManager>(),
                userContainer.Get<ISignalRAppStateProvider>(),
                loggingManager,
                userContainer.Get<IUserSubscriptionManager>(),
                videoManager,
                featureFlagManager,
                userContainer.Get<UserStatusManager>(),
                serverDateTimeProvider,
                sydenorUrlProvider,
                userContainer.Get<IUserAvatarManager>(),
                userContainer.Get<LoadingScreenManager>());
            commandDispatcher.RegisterAsUserProcessor(startTrainingProcessor);

            // Uses the build configuration and the messenger kept from the constructor together
            // with the user's subscription manager.
            var showSubscriptionProcessor = new ShowSubscriptionCommandProcessor(
                buildConfig,
                analyticEventManager,
                userContainer.Get<IUserSubscriptionManager>(),
                sydenorUrlProvider,
                messenger);
            commandDispatcher.RegisterAsUserProcessor(showSubscriptionProcessor);

            // Needs only the URL provider, so it does not depend on anything in the user
            // container.
            var showLoyaltyProgrammeProcessor = new ShowLoyaltyProgrammeCommandProcessor(
                sydenorUrlProvider);
            commandDispatcher.RegisterAsUserProcessor(showLoyaltyProgrammeProcessor);

            // Register and unregister each fetch IChallengeManager with their own Get call rather
            // than one shared local.
            var registerChallengeProcessor = new RegisterForChallengeCommandProcessor(
                userContainer.Get<IChallengeManager>());
            commandDispatcher.RegisterAsUserProcessor(registerChallengeProcessor);

            var unregisterChallengeProcessor = new UnregisterFromChallengeCommandProcessor(
                userContainer.Get<IChallengeManager>());
            commandDispatcher.RegisterAsUserProcessor(unregisterChallengeProcessor);

            // Takes no dependencies at all but is still registered as a user processor, so it is
            // removed along with the others on unregister.
            var showNewUserTutorialProcessor = new ShowNewUserTutorialCommandProcessor();
            commandDispatcher.RegisterAsUserProcessor(showNewUserTutorialProcessor);

            // Receives the route manager, the app-wide video manager and the shared workout
            // manager.
            var removeFromCollectionProcessor = new RemoveFromCollectionProcessor(
                userContainer.Get<IRouteManager>(),
                videoManager,
                workoutManager);
            commandDispatcher.RegisterAsUserProcessor(removeFromCollectionProcessor);

            var selectRouteForWorkoutProcessor = new SelectRouteForWorkoutProcessor(
                workoutManager);
            commandDispatcher.RegisterAsUserProcessor(selectRouteForWorkoutProcessor);

            var friendCommandProcessor = new FriendCommandProcessor(
                userContainer.Get<IEventManager>());
            commandDispatcher.RegisterAsUserProcessor(friendCommandProcessor);

            // Receives the messenger as well as the user's device set manager.
            var shiftingCommandProcessor = new ShiftingCommandProcessor(
                userContainer.Get<DeviceSetManager>(), messenger);
            commandDispatcher.RegisterAsUserProcessor(shiftingCommandProcessor);

            // Combines the app-wide video manager with the user's route manager.
            var videoDownloadCommandProcessor = new VideoDownloadCommandProcessor(
                videoManager,
                userContainer.Get<IRouteManager>());
            commandDispatcher.RegisterAsUserProcessor(videoDownloadCommandProcessor);
        }

        /// <summary>
        /// Removes the whole user-processor group in one dispatcher call, including any registered
        /// by repeated RegisterUserCommandProcessors calls.
        /// </summary>
        public void UnregisterUserCommandProcessors()
        {
            commandDispatcher.UnregisterUserProcessors();
        }
    }
}
