/*
 * Holds the services that belong to one signed-in user in a dictionary keyed by service type, and
 * lets IoC look them up there. AddHandlers makes each listed type resolve through Get at the
 * moment it is asked for. Configure builds every service in dependency order, and some
 * constructors pull earlier services back out through IoC. Init and MandatoryDataInit then run the
 * data loaders that Set collected. LogoutAll and RemoveAll take the user's session down again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using BestHTTP.SignalRCore;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend;
using Sydenor.Backend.Career;
using Sydenor.Backend.Utils.DateTimeHelper;
using ArApp.Bff.Client;
using Sydenor.Backend.Activity;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.AR;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.CompApp;
using Sydenor.Backend.Coins;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.DataStore;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.RemoteAuth;
using Sydenor.Backend.Device.RemoteControl;
using Sydenor.Backend.Device.Shifting.VirtualGearing;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.PlatformSpecific;
using Sydenor.Backend.Friend;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.GlobalChallenge;
using Sydenor.Backend.Health;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Kudos;
using Sydenor.Backend.LongTermChallenge;
using Sydenor.Backend.LoadingScreens;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Network.SignalR.SignalRProvider;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent;
using Sydenor.Backend.Network.Storage;
using Sydenor.Backend.Network.Retry;
using Sydenor.Backend.Network.Zeroconf;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Model;
using Sydenor.Backend.NewContent;
using Sydenor.Backend.NewContent.Content;
using Sydenor.Backend.Notification;
using Sydenor.Backend.PersonalRecords;
using Sydenor.Backend.QuestLog;
using Sydenor.Backend.QuestLog.Content;
using Sydenor.Backend.Ratebox;
using Sydenor.Backend.Recommendation;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.PacePartner;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Sys.AppSession;
using Sydenor.Backend.Snapshots;
using Sydenor.Backend.Tos;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.Tutorial;
using Sydenor.Backend.TrainingCalendar;
using Sydenor.Backend.TrainingPlan;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.ReverseTrial;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.User.Statistics;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Onboarding;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.UnityCloudServices;
using Sydenor.Backend.UnityCloudServices.ABTesting;
using Sydenor.Backend.UserStatus;
using Sydenor.Backend.WeeklyGoal;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Models;
using Sydenor.UI.GlobalChallenge;
using Sydenor.UI.Notification.PopUp;
using Sydenor.UI.Snapshots;
using Sydenor.UI.Sys.UserDeepLink;
using Sydenor.UI.Sys.Video;
using Sydenor.UI.Training.Settings;
using PeldaRia.Configurations;
using PeldaRia.Analytics;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Utils.Threading;
using static Sydenor.UI.Sys.Video.IVideoPlayerFactory;

namespace Sydenor
{
    /// <summary>
    /// Stands in for the whole per-user object graph: it is the store the IoC handlers read from, a
    /// mandatory-data loader that combines all collected loaders, and a refreshable that runs the
    /// services it registered.
    /// </summary>
    public class UserContainer : IUserContainer, IUserMandatoryDataLoader, IRefreshable
    {
        private readonly IEventAggregator messenger;
        /// <summary>
        /// Null until RegisterRefreshables runs near the end of ConfigureServices, and reset to
        /// null by RemoveAll.
        /// </summary>
        private Backend.Refreshing.Refreshables refreshables = null;

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Both the logger's debug level and the app-start configuration flag must be on before the
        /// configuration trace messages are written.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled && AppConfig.DebugLog.DebugAppStartConfiguration;

        /// <summary>
        /// Becomes true only as the last step of ConfigureServices, so a configuration that throws
        /// partway leaves it false. LogoutAll and RemoveAll set it back to false.
        /// </summary>
        public bool IsConfigured { get; private set; } = false;

        /// <summary>
        /// Keyed by the type argument given to Set, not by the runtime type, so an instance stored
        /// as an interface is found only under that interface. Every access to it takes a lock on
        /// the dictionary itself.
        /// </summary>
        private readonly Dictionary<Type, object> entries = new Dictionary<Type, object>();

        /// <summary>
        /// Filled by Set with every stored service that is an IUserDataLoader.
        /// ExecuteNonMandatoryDataInit empties it after its first run.
        /// </summary>
        private readonly List<IUserDataLoader> onInitDataLoaders = new List<IUserDataLoader>();

        /// <summary>
        /// Filled by Set with every stored IUserMandatoryDataLoader. After each run only the
        /// loaders that are still not ready stay in it.
        /// </summary>
        private readonly List<IUserMandatoryDataLoader> onInitMandatoryDataLoaders = new List<IUserMandatoryDataLoader>();

        /// <summary>
        /// Wraps ExecuteDataInit. Every call to MandatoryDataInit goes through it rather than
        /// calling the loaders directly.
        /// </summary>
        private readonly OnlyOneTask<bool> dataInitTask;

        private readonly IBuildConfig buildConfig;
        private IUserSettingsManager userSettingsManager;
        private readonly IMetricManager metricManager;

        public UserContainer(IEventAggregator messenger, IBuildConfig buildConfig, IMetricManager metricManager)
        {
            this.messenger = messenger;
            // If the caller passes no build config, the one registered in IoC is used.
            // MainDeviceAdapter and TrainingActivityFactory receive this value.
            this.buildConfig = buildConfig ?? IoC.Get<IBuildConfig>();
            this.metricManager = metricManager;

            // Built in the constructor so that the wrapper exists before Init or any other caller
            // asks for mandatory data.
            dataInitTask = new OnlyOneTask<bool>(ExecuteDataInit);
        }

        /// <summary>
        /// Does nothing while no user is configured. This covers the time before ConfigureServices
        /// finishes and the time after LogoutAll or RemoveAll.
        /// </summary>
        async Task IRefreshable.RefreshAsync()
        {
            if (!IsConfigured)
                return;

            // Falls back to a completed task when refreshables is null, so a refresh that arrives
            // before registration or after RemoveAll finishes at once.
            await (refreshables?.Run() ?? Task.CompletedTask);
        }

        /// <summary>
        /// The bool result is the mandatory-load outcome from ExecuteDataInit. Non-mandatory
        /// loading runs alongside it, but its outcome never changes this result.
        /// </summary>
        public Task<bool> MandatoryDataInit(CancellationToken ct)
        {
            return dataInitTask.GetOrInvokeAsync(ct);
        }

        /// <summary>
        /// Checks only the loaders still in the list. Ready ones are removed after each run, and an
        /// empty list counts as ready.
        /// </summary>
        public bool MandatoryDataReady => onInitMandatoryDataLoaders.All(l => l.MandatoryDataReady);

        /// <summary>
        /// A type resolves through IoC to this container only if it is listed here. Services that
        /// are stored but not listed, such as the loading screen and training calendar managers,
        /// can be reached only through Get&lt;T&gt; on this instance.
        /// </summary>
        public void AddHandlers(SimpleContainer container)
        {
            AddHandler<IUserSettingsManager>(container);
            AddHandler<IAppSessionManager>(container);
            AddHandler<CareerManager>(container);
            AddHandler<IRouteManager>(container);
            AddHandler<IWorkoutManager>(container);
            AddHandler<IChallengeManager>(container);
            AddHandler<GlobalChallengeManager>(container);
            AddHandler<IGlobalChallengeRegistrationManager>(container);
            AddHandler<GlobalChallengeController>(container);
            AddHandler<LongTermChallengeManager>(container);
            AddHandler<IEventManager>(container);
            AddHandler<TrainingManager>(container);
            AddHandler<IUserSubscriptionManager>(container);
            AddHandler<DeviceSetManager>(container);
            AddHandler<IDeviceRemoteAuthManager>(container);
            AddHandler<UserDeviceSetsDao>(container);
            AddHandler<IOnboardingManager>(container);
            // Both spellings are registered, and ConfigureServices stores the same
            // OnboardingManger instance under each key.
            AddHandler<IOnboardingManger>(container);
            AddHandler<ITrialChallengeManager>(container);
            AddHandler<ITrainingPlanManager>(container);
            AddHandler<IActivityManager>(container);
            AddHandler<ISnapshotManager>(container);
            AddHandler<SnapshotManager>(container);
            AddHandler<ITakeSnapshotsManager>(container);
            AddHandler<ISessionMeasuredDataManager>(container);
            AddHandler<ISignalRAppStateProvider>(container);
            AddHandler<CompAppHub>(container);
            AddHandler<ServerEventHub>(container);
            AddHandler<CompAppLoginManager>(container);
            AddHandler<IVideoPlayerFactory>(container);
            AddHandler<IAvatarInfoManager>(container);
            AddHandler<IAssetInstanceManager>(container);
            AddHandler<IUserAvatarManager>(container);
            AddHandler<ABTestingManager>(container);
            AddHandler<IChallengeDataProvider>(container);
            AddHandler<IPersonalRecordsManager>(container);
            AddHandler<ICoinsManager>(container);
            AddHandler<IAvatarAssetManager>(container);
            AddHandler<IUserAvatarInitializer>(container);
            AddHandler<ITrainingScreenSettingsFactory>(container);
            AddHandler<IVirtualPartnerManager>(container);
            AddHandler<IContentProvider>(container);
            AddHandler<RecommendationManager>(container);
            AddHandler<CompAppActionsManager>(container);
            AddHandler<QuestLogManager>(container);
            AddHandler<TosManager>(container);
            AddHandler<WeeklyGoalManager>(container);
            AddHandler<RateboxManager>(container);
            AddHandler<ReverseTrialManager>(container);
            AddHandler<UserStatisticsManager>(container);
            AddHandler<KudosManager>(container);
            AddHandler<UserStatusManager>(container);
            AddHandler<INotificationPopUpController>(container);
            AddHandler<IFriendManager>(container);
            AddHandler<INotificationManager>(container);
            AddHandler<IUnityServicesAuthenticationProvider>(container);
            AddHandler<IDataStoreManager>(container);
            AddHandler<ITrainingActivityFactory>(container);
            AddHandler<FtpZoneInfo>(container);
            AddHandler<IVirtualGearManager>(container);
            AddHandler<INewContentManager>(container);
            AddHandler<IRideScreenCustomizationManager>(container);
            AddHandler<IRideTutorialManager>(container);
            AddHandler<MainDeviceAdapter>(container);
            AddHandler<PacePartnersDefaultSettingProvider>(container);
        }

        public void Configure(IUserProfile user, IFeatureFlagManager featureFlagManager)
        {
            try
            {
                ConfigureServices(user, featureFlagManager);
            }
            catch (Exception ex)
            {
                // Tears down whatever ConfigureServices had stored before it failed: hubs are
                // disconnected, disposables are disposed and the loader lists are emptied. This
                // keeps a later Configure from starting on half-built state.
                LogoutAll();
                RemoveAll();
                Log.Error(ex, "UserContainer failed to configure: {Message}", ex.Message);
                // Rethrows the original exception with its stack intact, so the caller still sees
                // that configuration failed.
                throw;
            }
        }

        /// <summary>
        /// The order of the steps matters. Each service receives the instances built before it, and
        /// some constructors call IoC.Get for a type whose handler reads back from entries, so that
        /// type must already be stored by Set.
        /// </summary>
        private void ConfigureServices(IUserProfile user, IFeatureFlagManager featureFlagManager)
        {
            if (Debug)
                Log.Debug("{Container}.{Method} started", nameof(UserContainer), nameof(ConfigureServices));

            // A null profile is fatal here because nearly every service below is keyed to the
            // user's FirebaseUid.
            if (user == null)
            {
                Log.Fatal("{ParamName} null, should not happen", nameof(user));
                throw new ArgumentNullException(nameof(user));
            }
            // An empty uid is rejected as well, because the DAOs and managers that take the uid
            // would otherwise be tied to no user.
            if (String.IsNullOrEmpty(user.FirebaseUid))
            {
                Log.Error("{ParamName} is null or empty!", nameof(user.FirebaseUid));
                throw new ArgumentNullException(nameof(user.FirebaseUid));
            }


            // Identify user on our logging services
            IdentifyUser(user);

            // The token provider is shared. The Unity services authentication, career, personal
            // records and subscription managers all receive this same instance.
            var authTokenProvider = IoC.Get<IOAuthTokenProvider>();
            var unityServicesAuthenticationProvider = new UnityServicesAuthenticationManager(authTokenProvider);
            Set<IUnityServicesAuthenticationProvider>(unityServicesAuthenticationProvider);

            // The AB testing manager is stored under its concrete type, which matches the
            // ABTestingManager handler. TakeSnapshotsManager receives it directly further down.
            var abTestingManager = new ABTestingManager(user.FirebaseUid, unityServicesAuthenticationProvider);
            Set(abTestingManager);

            var bffUserClient = IoC.Get<IBffUserClient>();
            var dataStoreManager = new DataStoreManager(bffUserClient);
            Set<IDataStoreManager>(dataStoreManager);
            var userProfileManager = IoC.Get<IUserProfileManager>();
            // Kept in a field as well as in entries so that the code below can pass it directly.
            // The later IoC.Get<IUserSettingsManager> call resolves to this same object through
            // the handler.
            userSettingsManager = new UserSettingsManager(user, IoC.Get<UserDao>(), dataStoreManager);
            Set<IUserSettingsManager>(userSettingsManager);
            var deviceSubscriptionManager = new DeviceSubscriptionManager(
                IoC.Get<PlatformMethods>(),
                bffUserClient,
                IoC.Get<IBffSubscriptionClient>());
            Set<IDeviceSubscriptionManager>(deviceSubscriptionManager);
            var rideScreenCustomizationManager = new RideScreenCustomizationManager(userSettingsManager);
            Set<IRideScreenCustomizationManager>(rideScreenCustomizationManager);

            // Passed unchanged to AppSessionManager as its retry limit for the network listener.
            int networkListenerMaxRetryAttempts = 14400;

            // NotificationManager receives this instance near the end of the method.
            var appSessionManager = new AppSessionManager(userProfileManager, networkListenerMaxRetryAttempts);
            Set<IAppSessionManager>(appSessionManager);

            var dateTimeProvider = IoC.Get<ICurrentDateTimeProvider>();
            var eventAggregator = IoC.Get<IEventAggregator>();

            // Must be stored before appStateProvider below resolves the same instance through IoC.
            var signalRAppStateProvider = new SignalRAppStateProvider(dateTimeProvider);
            Set<ISignalRAppStateProvider>(signalRAppStateProvider);

            // Two separate SignalR connections share the same authentication provider: one for the
            // companion-app hub URL and one for the main server-event hub URL.
            var compAppHubConnectionProvider = new SignalRBestHttp(AppConfig.AppControlCompAppHubUrl,
                IoC.Get<IAuthenticationProvider>());

            var serverEventAppHubConnectionProvider = new SignalRBestHttp(AppConfig.NrtcMainHubUrl,
                IoC.Get<IAuthenticationProvider>());

            // The companion-app hub gets the app state provider stored just above and the app
            // version. Init connects it later, and only when the network is up.
            Set(new CompAppHub(compAppHubConnectionProvider,
                signalRAppStateProvider,
                eventAggregator,
                AppConfig.Version));

            Set(new ServerEventHub(serverEventAppHubConnectionProvider,
                eventAggregator));

            Set(new CompAppLoginManager(userSettingsManager));

            // Stored under its concrete type, and TrainingManager receives it directly at the end
            // of the method.
            var careerManager = new CareerManager(user.FirebaseUid, IoC.Get<IBffAchievementClient>(),
                IoC.Get<IBffCareerClient>(), null, authTokenProvider);
            Set(careerManager);

            var analyticEventManager = IoC.Get<IAnalyticEventManager>();
            var httpRequestManager = IoC.Get<IHttpRequestManager>();
            var routesClient = IoC.Get<IBffRoutesClient>();
            var routeVideoManager = IoC.Get<RouteVideoManager>();

            var trialChallengeManager = new TrialChallengeManager(user.FirebaseUid,
                IoC.Get<IBffTrialChallengeClient>(),
                analyticEventManager);
            Set<ITrialChallengeManager>(trialChallengeManager);

            var cacheBuilderFactory = IoC.Get<ISydenorCacheBuilderFactory>();
            var trainingPlanManager = new TrainingPlanManager(
                IoC.Get<IBffTrainingPlansClient>(),
                dateTimeProvider,
                cacheBuilderFactory,
                featureFlagManager);
            Set<ITrainingPlanManager>(trainingPlanManager);

            var personalRecordsManager = new PersonalRecordsManager(
                IoC.Get<IBffPersonalRecordsClient>(),
                authTokenProvider,
                dateTimeProvider,
                eventAggregator,
                cacheBuilderFactory);
            Set<IPersonalRecordsManager>(personalRecordsManager);

            var platformMethods = IoC.Get<PlatformMethods>();
            var clock = IoC.Get<IClock>();
            var bffSubscriptionClient = IoC.Get<IBffSubscriptionClient>();
            var userSubscriptionManager = new UserSubscriptionManager(
                bffSubscriptionClient,
                authTokenProvider,
                deviceSubscriptionManager,
                dateTimeProvider,
                clock,
                cacheBuilderFactory);
            Set<IUserSubscriptionManager>(userSubscriptionManager);

            Set(new TosManager(IoC.Get<IBffTermsOfServiceClient>()));

            var challengeDataProvider = new ChallengeBffDataProvider(
                IoC.Get<IBffChallengeClient>(),
                IoC.Get<ICancellationSourceProvider>());
            Set<IChallengeDataProvider>(challengeDataProvider);
            // The challenge manager must exist before RouteManager and WorkoutManager, which both
            // take it, and before the deep link factory.
            var challengeManager = new ChallengeManager(challengeDataProvider, eventAggregator);
            Set<IChallengeManager>(challengeManager);

            var globalChallengeClient = IoC.Get<IBffGlobalChallengeClient>();

            var globalChallengeManager = new GlobalChallengeManager(
                globalChallengeClient, 
                eventAggregator, 
                featureFlagManager);

            Set(globalChallengeManager);
            
            // Registration wraps the global challenge manager built just above, so both work on
            // one instance.
            Set<IGlobalChallengeRegistrationManager>(
                new GlobalChallengeRegistrationManager(globalChallengeManager));

            var longTermChallengeClient = IoC.Get<IBffLongTermChallengeClient>();
            var longTermChallengeManager = new LongTermChallengeManager(longTermChallengeClient, eventAggregator, dateTimeProvider, cacheBuilderFactory, featureFlagManager);
            Set(longTermChallengeManager);

            // Built before EventManager, WorkoutManager, BffContentProvider and
            // TrainingScreenSettingsFactory, which all take this instance.
            var routeManager = new RouteManager(
                user.FirebaseUid,
                routesClient,
                routeVideoManager,
                challengeManager,
                httpRequestManager,
                dateTimeProvider,
                cacheBuilderFactory);
            Set<IRouteManager>(routeManager);

            var eventManager = new EventManager(userProfileManager,
                IoC.Get<IBffEventsClient>(),
                httpRequestManager,
                dateTimeProvider,
                cacheBuilderFactory);
            Set<IEventManager>(eventManager);

            var workoutManager = new WorkoutManager(
                IoC.Get<IBffWorkoutsClient>(),
                userProfileManager,
                challengeManager,
                routeManager);
            Set<IWorkoutManager>(workoutManager);
            // Uses only the user profile manager, so it has no ordering need beyond that.
            Set(new FtpZoneInfo(userProfileManager));

            var bffActivityClient = IoC.Get<IBffActivityClient>();
            var virtualPartnerManager = new VirtualPartnerManager(
                userProfileManager,
                routesClient,
                bffActivityClient);
            Set<IVirtualPartnerManager>(virtualPartnerManager);

            // Resolves through the handler to the SignalRAppStateProvider stored earlier.
            // SnapshotManager and KudosManager both receive it.
            var appStateProvider = IoC.Get<ISignalRAppStateProvider>();

            var activityDao = new ActivityDao(user.FirebaseUid);
            var healthActivityManager = IoC.Get<IHealthActivityManager>();
            // ActivityMediaRemoteStorageManager takes this activity manager directly, so the
            // manager must be built first.
            var activityManager = new ActivityManager(activityDao, httpRequestManager, bffActivityClient,
                healthActivityManager, featureFlagManager);
            Set<IActivityManager>(activityManager);

            // The snapshot manager reaches remote storage through a storage manager built inline,
            // which shares the HTTP request manager and activity client with ActivityManager.
            var snapshotManager = new SnapshotManager(
                new ActivityMediaRemoteStorageManager(
                    httpRequestManager,
                    bffActivityClient,
                    activityManager),
                appStateProvider);
            Set<ISnapshotManager>(snapshotManager);

            var previewPhotoUploadSnapshotsManager = new TakeSnapshotsManager(snapshotManager, userSettingsManager,
                featureFlagManager, abTestingManager);
            Set<ITakeSnapshotsManager>(previewPhotoUploadSnapshotsManager);
            
            var serverDateTimeProvider = IoC.Get<IServerDateTimeProvider>();

            var recommendationManager = new RecommendationManager(IoC.Get<IBffRecommendationClient>());
            Set(recommendationManager);

            // Stored under both interface keys so that either one resolves to this single
            // instance.
            var onboardingManger = new OnboardingManger(userSettingsManager);
            Set<IOnboardingManager>(onboardingManger);
            Set<IOnboardingManger>(onboardingManger);

            var avatarInfoManager = new AvatarInfoManager(IoC.Get<IBffAvatarClient>(), dateTimeProvider,
                user.FirebaseUid, cacheBuilderFactory);
            Set<IAvatarInfoManager>(avatarInfoManager);

            var avatarAssetManager = new AvatarAssetManager(dateTimeProvider, cacheBuilderFactory);
            Set<IAvatarAssetManager>(avatarAssetManager);
            // Built here but stored only after the avatar initializer. The UserAvatarManager below
            // resolves IAssetInstanceManager through IoC, so the Set must stay before it is built.
            var assetInstanceManager = new AssetInstanceManager(avatarAssetManager, featureFlagManager, httpRequestManager, IoC.Get<IMetricManager>());
            var avatarPartsManager = IoC.Get<IAvatarPartsManager>();
            Set<IUserAvatarInitializer>(new BasicUserAvatarInitializer(
                avatarPartsManager,
                assetInstanceManager,
                avatarInfoManager,
                avatarAssetManager,
                IoC.Get<AppSettingsManager>(),
                IoC.Get<IMetricManager>(),
                IoC.Get<ICancellationTokenProvider>()));
            Set<IAssetInstanceManager>(assetInstanceManager);
            // The asset instance manager and the settings manager come through IoC here. Both
            // resolve through the handlers to the instances stored above.
            var userAvatarManager = new UserAvatarManager(avatarInfoManager, avatarPartsManager, eventAggregator,
                IoC.Get<IAssetInstanceManager>(), IoC.Get<IUserSettingsManager>());
            Set<IUserAvatarManager>(userAvatarManager);

            // NewContent
            var bffContentClient = IoC.Get<IBffContentClient>();
            // NewContentContentProvider later resolves this same instance through
            // IoC.Get<INewContentManager>, so this Set must come first.
            Set<INewContentManager>(new NewContentManager(bffContentClient, userAvatarManager));

            Set<IVideoPlayerFactory>(new VideoPlayerFactory(featureFlagManager));
            Set<ICoinsManager>(new CoinsManager(IoC.Get<IBffWalletClient>()));

            var userDeviceSetsDao = new UserDeviceSetsDao(user.FirebaseUid);
            Set(userDeviceSetsDao);
            if (Debug)
                Log.Debug("Using {DeviceSetsDaoName}", nameof(UserDeviceSetsDao));
            var mainDeviceAdapter = new MainDeviceAdapter(
                IoC.Get<IDeviceEnvironment>(),
                IoC.Get<IPlatformProvider>(),
                IoC.Get<INetServiceBrowserFactory>(),
                IoC.Get<IRetryPolicyFactory>(),
                userSettingsManager,
                IoC.Get<INetworkCheckingManager>(),
                buildConfig);
            Set(mainDeviceAdapter);
            // Gets its gear table and ratio precision from VirtualGearConfig. SampleSourceFactory
            // then wraps it.
            var virtualGearManager = new VirtualGearManager(VirtualGearConfig.ZwiftVirtualGears, VirtualGearConfig.GearRationPrecision);
            Set<IVirtualGearManager>(virtualGearManager);
            var sampleSourceFactory = new SampleSourceFactory(virtualGearManager, IoC.Get<IRemoteControlControllerFactory>());
            Set<ISampleSourceFactory>(sampleSourceFactory);
            // Takes the device sets DAO, the main adapter and the sample source factory built just
            // above, and uses the DeviceEnvironment singleton rather than the IoC-resolved
            // environment given to MainDeviceAdapter.
            var deviceSetManager = new DeviceSetManager(userDeviceSetsDao, DeviceEnvironment.GetInstance(),
                mainDeviceAdapter, userProfileManager, sampleSourceFactory, messenger);
            // Only a true config value is ever written, so when the flag is off the manager keeps
            // its own default.
            if (AppConfig.ForceSimulatorEnabledOnStartUp)
            {
                deviceSetManager.UseSimulators = AppConfig.ForceSimulatorEnabledOnStartUp;
            }

            // When the config carries an override date, it is written into the user's local
            // settings during every configuration.
            var lastFtpTestDate = AppConfig.OverrideLastFtpTestDate;
            if (lastFtpTestDate != null)
            {
                userSettingsManager.SaveLocalSettings(data => data.LastFtpTestDate = lastFtpTestDate.Value);
            }
            
            Set(deviceSetManager);
            var deviceRemoteAuthManager = new DeviceRemoteAuthManager(mainDeviceAdapter, httpRequestManager);
            Set<IDeviceRemoteAuthManager>(deviceRemoteAuthManager);

            var reverseTrialManager = new ReverseTrialManager(userSubscriptionManager, bffSubscriptionClient: bffSubscriptionClient);
            Set(reverseTrialManager);
            var friendManager = new BffFriendManager(
                IoC.Get<IBffFriendsClient>(), 
                IoC.Get<ICancellationSourceProvider>(), 
                messenger);
            Set<IFriendManager>(friendManager);
            // Falls back to the default unit system when there is no profile manager or no current
            // user.
            var rideTutorialManager = new RideTutorialManager(
                user.FirebaseUid, featureFlagManager, 
                IoC.Get<IBffTutorialRideClient>(),
                userProfileManager?.GetUser()?.UnitSystem ?? default);

            Set<IRideTutorialManager>(rideTutorialManager);
            var loadingScreenManager = new LoadingScreenManager(IoC.Get<IBffLoadingScreensClient>());
            Set(loadingScreenManager);

            // Built late because it takes most of the managers created above. It must stay after
            // every manager in its argument list.
            var trainingScreenSettingsFactory = new TrainingScreenSettingsFactory(
                userSettingsManager,
                userSubscriptionManager,
                routeManager,
                eventManager,
                workoutManager,
                IoC.Get<ARManager>(),
                avatarInfoManager,
                assetInstanceManager,
                virtualPartnerManager,
                serverDateTimeProvider,
                deviceSetManager, reverseTrialManager,
                IoC.Get<IMultiplayerDataManager>(),
                userProfileManager,
                friendManager,
                rideTutorialManager, 
                featureFlagManager, 
                userAvatarManager);


            Set<ITrainingScreenSettingsFactory>(trainingScreenSettingsFactory);

            var questsClient = IoC.Get<IBffQuestsClient>();
            var questLogManager = new QuestLogManager(questsClient, userAvatarManager);
            Set(questLogManager);

            var weeklyGoalsClient = IoC.Get<IBffWeeklyGoalsClient>();
            var weeklyGoalManager = new WeeklyGoalManager(
                user.FirebaseUid,
                weeklyGoalsClient,
                cacheBuilderFactory, 
                dateTimeProvider);

            Set(weeklyGoalManager);

            Set(new UserStatisticsManager(bffUserClient, cacheBuilderFactory, dateTimeProvider, user.FirebaseUid));
            
            Set(new KudosManager(appStateProvider, userSettingsManager));
            
            Set(new UserStatusManager(bffUserClient));

            // Shares the global challenge manager with the registration manager, so both see the
            // same challenge state.
            var globalChallengeController = new GlobalChallengeController(globalChallengeManager, avatarPartsManager, userSettingsManager);
            Set(globalChallengeController);

            var rateboxClient = IoC.Get<IBffRateBoxClient>();
            Set(new RateboxManager(rateboxClient, featureFlagManager));

            var trainingCalendarClient = IoC.Get<IBffTrainingCalendarClient>();
            Set(new TrainingCalendarManager(trainingCalendarClient));
            
            // Content Providers
            var mainContentProvider = new MainContentProvider();
            // The quest log, new content and BFF content providers are combined under one main
            // provider below.
            var questLogContentProvider = new QuestLogContentProvider(questLogManager);
            // Resolves the NewContentManager stored above.
            var newContentContentProvider = new NewContentContentProvider(IoC.Get<INewContentManager>());
            // Stored under its concrete type. It has no entry in AddHandlers.
            Set<ContentChangeListener>(new ContentChangeListener());

            // The BFF provider gets the workout and route managers, so both must already exist.
            var contentProvider = new BffContentProvider(bffContentClient, dateTimeProvider, cacheBuilderFactory, 
                workoutManager, routeManager);
            
            // Providers are registered in this order: quest log, then new content, then BFF.
            // RegisterRefreshables later reads this same list back.
            mainContentProvider.RegisterContentProvider(questLogContentProvider);
            mainContentProvider.RegisterContentProvider(newContentContentProvider);
            mainContentProvider.RegisterContentProvider(contentProvider);
            // The combined provider is the only one stored as IContentProvider, so IoC resolves
            // that type to it.
            Set<IContentProvider>(mainContentProvider);
            
            // The last service built before refreshables are collected. It takes the device set,
            // career, avatar, asset and settings managers.
            Set(new TrainingManager(
                userProfileManager,
                deviceSetManager,
                careerManager,
                userAvatarManager,
                assetInstanceManager,
                userSettingsManager, featureFlagManager));

            // Collects refreshables from the entries stored so far and from the content providers.
            // A service stored after this call, such as the notification managers or the pace
            // partner provider, is not part of the refresh.
            RegisterRefreshables(mainContentProvider);
            // Analytics and logging metadata are tied to this user here. LogoutAll unregisters
            // both.
            IoC.Get<ISydenorAnalyticDataRegistration>().RegisterUser(user);
            IoC.Get<ILoggingMetadataManager>().RegisterUser(user);
            Set(new CompAppActionsManager(messenger, IoC.Get<IAppCommandDispatcher>()));

            var urlProvider = IoC.Get<SydenorUrlProvider>();
            // Stored under its concrete type, and it has no entry in AddHandlers.
            Set(new UserDeepLinkManagerFactory(
                messenger,
                eventManager,
                challengeManager,
                IoC.Get<DeepLinkProcessor>(),
                platformMethods,
                urlProvider,
                friendManager));

            var notificationsClient = IoC.Get<IBffNotificationsClient>();
            var notificationManager = new NotificationManager(notificationsClient, appSessionManager);
            Set<INotificationManager>(notificationManager);
            // The pop-up controller shares the notification manager built on the line above.
            Set<INotificationPopUpController>(new NotificationPopUpController(notificationManager, avatarPartsManager, assetInstanceManager, IoC.Get<DeepLinkProcessor>(), urlProvider));

            Set<ITrainingActivityFactory>(new TrainingActivityFactory(IoC.Get<PlatformMethods>(), buildConfig));
            Set(new PacePartnersDefaultSettingProvider(
                userProfileManager,
                featureFlagManager,
                userSettingsManager,
                userSubscriptionManager));

            // The download folder is read from local settings once per configuration. A later
            // change to the setting is not applied here.
            var routeVideoMngr = IoC.Get<RouteVideoManager>();
            routeVideoMngr.DownloadFolder = userSettingsManager.GetLocalSettings().DownloadsFolder;
            // Set only after every service is stored. RefreshAsync and callers that check
            // IsConfigured treat the container as usable only from this point.
            IsConfigured = true;

            if (Debug)
                Log.Debug("{Container}.{Method} done", nameof(UserContainer), nameof(ConfigureServices));
        }

        /// <summary>
        /// Call only after Configure. Otherwise Get&lt;CompAppHub&gt; returns null and the hub
        /// calls below fail.
        /// </summary>
        public void Init()
        {
            // A failure in the version check is logged and swallowed, so Init still goes on to
            // connect the hubs and load data.
            TryCheckPreInitChanges();
            // Hubs are connected only when the network checker reports Connected at this moment.
            // Init does not retry them later.
            if (IoC.Get<INetworkCheckingManager>().CurrentStatus.Status ==
                NetworkCheckingStatusType.Connected)
            {
                this.Get<CompAppHub>().ConnectAsync().AsyncCall();
                this.Get<ServerEventHub>().ConnectAsync().AsyncCall();
            }

            // The returned task is not awaited. The outcome reaches listeners through
            // UserMandatoryDataLoadedMessage when the load is not cancelled.
            MandatoryDataInit(CancellationToken.None);
        }

        // should finish the tasks that needs to be done
        public void LogoutAll()
        {
            // The shared rider view is destroyed before the asset instances it may use are
            // unloaded.
            RenderedRiderModelView.DestroySharedInstance();
            // These IoC lookups go through the handlers to this container, so each one yields null
            // when nothing is stored. That is why the null-conditional calls are used.
            IoC.Get<IAssetInstanceManager>()?.ForceUnloadAll();
            IoC.Get<LogOnceManager>()?.SetFirebaseUid(String.Empty);
            IoC.Get<ISydenorAnalyticDataRegistration>()?.UnregisterUser();
            IoC.Get<ILoggingMetadataManager>()?.UnregisterUser();

            // The disconnect tasks are handed to AsyncCall rather than awaited, so LogoutAll
            // returns before the hubs have closed.
            var compAppHub = IoC.Get<CompAppHub>();
            if (null != compAppHub)
                compAppHub.DisconnectAsync().AsyncCall();
            var serverEventHub = IoC.Get<ServerEventHub>();
            if (null != serverEventHub)
                serverEventHub.DisconnectAsync().AsyncCall();

            // Only IsConfigured is reset here. Stored services remain in entries until RemoveAll
            // runs.
            IoC.Get<IFeatureFlagManager>()?.OnUserLogout();
            
            // With this false, RefreshAsync returns at once even though refreshables may still be
            // set.
            IsConfigured = false;
        }

        public void RemoveAll()
        {
            //Before removing the handlers, everything device related should be disposed
            Get<DeviceSetManager>()?.Dispose();
            Get<MainDeviceAdapter>()?.Dispose();
            // Emptying both loader lists makes MandatoryDataReady report true until a new
            // Configure stores services again.
            onInitMandatoryDataLoaders.Clear();
            onInitDataLoaders.Clear();
            // Disposal runs inside the lock, so a Get or Set from another thread waits until
            // entries is empty.
            lock (entries)
            {
                foreach (var item in entries.Values.OfType<IDisposable>())
                    item.Dispose();
                entries.Clear();
                // Cleared under the same lock so that no refresh list keeps pointing at disposed
                // services.
                refreshables = null;
            }

            // Set again so that RemoveAll leaves the container unconfigured even when it is called
            // without LogoutAll.
            IsConfigured = false;
        }

        private static void IdentifyUser(IUserProfile userProfile)
        {
            // LogoutAll resets this uid to an empty string.
            IoC.Get<LogOnceManager>().SetFirebaseUid(userProfile.FirebaseUid);
        }
        
        /// <summary>
        /// The handler lambda reads entries at each resolution, not at registration time. A type
        /// therefore resolves to whatever is stored when it is asked for, and to null when nothing
        /// is stored.
        /// </summary>
        private void AddHandler<TService>(SimpleContainer container)
        {
            container.Handler<TService>(_ => this.Get<TService>());
        }

        /// <summary>
        /// Returns null for a type that was never stored, because the lookup gives the default
        /// value.
        /// </summary>
        public T Get<T>()
        {
            return (T)Get(typeof(T));
        }

        /// <summary>
        /// The lock keeps reads consistent with Set and RemoveAll, which change entries from other
        /// code paths.
        /// </summary>
        private object Get(Type type)
        {
            lock (entries)
                return entries.GetValueOrDefault(type);
        }

        /// <summary>
        /// Storing a second instance for the same type replaces the dictionary entry, but the
        /// loader lists below are appended to without any check.
        /// </summary>
        private void Set<TService>(TService impl)
        {
            lock (entries)
                entries[typeof(TService)] = impl;

            // A service is collected as a loader only if it implements the interface. Nothing else
            // registers loaders.
            if (impl is IUserMandatoryDataLoader mandatoryLoader)
                onInitMandatoryDataLoaders.Add(mandatoryLoader);

            if (impl is IUserDataLoader dataLoader)
                onInitDataLoaders.Add(dataLoader);
        }

        /// <summary>
        /// Must run after every service that should take part in refresh has been stored, because
        /// it copies from entries once.
        /// </summary>
        private void RegisterRefreshables(MainContentProvider contentProvider)
        {
            lock (entries)
            {
                // A new Refreshables object replaces any earlier one, so a repeated call does not
                // add to the previous list.
                refreshables = new Refreshables();
                foreach (var handler in entries.Values)
                {
                    if (handler is IRefreshable refreshable)
                        refreshables.Register(refreshable);
                }
            }

            // The content providers are not in entries, since only the main provider is stored.
            // They are added here one by one instead.
            contentProvider.RegisteredContentProviders.ForEach(p =>
            {
                if (p is IRefreshable refreshable)
                    refreshables.Register(refreshable);
            });
        }

        /// <summary>
        /// Catches every exception from the version check and logs it as an error.
        /// </summary>
        private void TryCheckPreInitChanges()
        {
            try
            {
                UpdateHelper.CheckAppVersionChangedForUser();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error updating version for user: {Message}", e.Message);
            }
        }

        /// <summary>
        /// Both loads are started before either one is awaited, so they run concurrently.
        /// </summary>
        private async Task<bool> ExecuteDataInit(CancellationToken ct)
        {
            var mandatoryDataTask = ExecuteMandatoryDataInit(ct);
            var nonMandatoryDataTask = ExecuteNonMandatoryDataInit(ct);
            
            await Task.WhenAll(mandatoryDataTask, nonMandatoryDataTask);

            // Reads Result only after WhenAll has finished. Both inner methods catch their own
            // exceptions, so the result is always available here.
            return mandatoryDataTask.Result;
        }
        
        /// <summary>
        /// The loop variable is named for mandatory loaders but walks the non-mandatory list.
        /// </summary>
        private async Task ExecuteNonMandatoryDataInit(CancellationToken ct)
        {
            try
            {
                var waitTasks = new List<Task>();
                // Every loader's DataInit is started. If one throws synchronously, the loop stops,
                // later loaders are not started, and the catch logs a warning.
                foreach (var mandatoryDataLoader in onInitDataLoaders)
                {
                    var task = mandatoryDataLoader.DataInit(ct);
                    // Only loaders with WaitForDataInit set delay the completion and the "loaded"
                    // log. The others run on unobserved.
                    if (mandatoryDataLoader.WaitForDataInit)
                        waitTasks.Add(task);
                }

                // If a waited task fails, the warning below is logged and the remaining waited
                // tasks are not reported individually.
                await Task.WhenAll(waitTasks);

                Log.Info("User non-mandatory data loaded");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Error during init of non-mandatory tasks");
            }
            
            // The list is emptied even after a failure, so later calls through MandatoryDataInit
            // start no non-mandatory loaders.
            onInitDataLoaders.Clear();
        }
        
        /// <summary>
        /// Example: with three loaders where one returns false and stays not ready, success is
        /// false and the list shrinks to that one loader. A later call reruns only that loader.
        /// </summary>
        private async Task<bool> ExecuteMandatoryDataInit(CancellationToken ct)
        {
            // An empty list also counts as ready, so with no loaders this returns true without
            // creating a metric or publishing a message.
            if (MandatoryDataReady)
                return true;

            // The metric scope times the whole run, including the wait for every loader, until the
            // method returns.
            using var scope = metricManager.CreateDurationMetricScope(Log.ForInfoEvent().Message($"{nameof(UserContainer)} | Mandatory data init execution"));

            bool success;
            try
            {
                // All loaders are started together with the same token. ToArray makes every
                // MandatoryDataInit call happen before the await.
                var initTasks = onInitMandatoryDataLoaders.Select(i => i.MandatoryDataInit(ct)).ToArray();

                // Success means every loader returned true. An empty array would also give true.
                success = (await Task.WhenAll(initTasks)).All(t => t);

                Log.Info("User mandatory data loaded (all success: {Result})", success);

                // When the token was cancelled, the outcome is returned but no message is
                // published.
                if (!ct.IsCancellationRequested)
                    messenger.PublishOnCurrentThread(new UserMandatoryDataLoadedMessage(success));
            }
            catch (Exception e)
            {
                // A thrown exception counts as failure, and no loaded message is published in that
                // case.
                Log.Warn(e, "Error during init of mandatory tasks");
                success = false;
            }

            // Runs after success and after failure alike. Loaders that became ready leave the
            // list, so MandatoryDataReady and the next run look only at the rest.
            onInitMandatoryDataLoaders.RemoveAll(l => l.MandatoryDataReady);
            return success;
        }
    }
}
