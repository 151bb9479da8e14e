/*
 * Sets up the app's Caliburn.Micro SimpleContainer, then drives startup and shutdown of the
 * services it holds. Configure registers services in an order that matters: several objects are
 * built on the spot from services registered just above them, and the platform layer goes in first
 * because registering it already resolves it. CreateBffOptions builds one options object, and
 * every backend client factory registered in Configure captures it. Start resolves what Configure
 * registered, initializes settings, language, platform and managers, and hands refreshable
 * services to RefreshManager. Quitting disposes those services again.
 */
using System;
using System.Text.Json;
using ArApp.Bff.Client;
using Caliburn.Micro;
using MPCommon.Loggers;
using MPCommon.TimeSync;
using Sydenor.Backend;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Auth;
using Sydenor.Backend.Auth.Analytics;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.AR;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Analytics;
using Sydenor.Backend.Device.RemoteControl;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event.Api;
using Sydenor.Backend.Notification.Api;
using Sydenor.Backend.Event.ServerTimeSynchronization;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Health;
using Sydenor.Backend.Health.Adapter;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.DeepLink.Receiver;
using Sydenor.Backend.Http.DeepLink.Resolver;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.AccountPortal;
using Sydenor.Backend.Http.UrlProvider.SydenorCom;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Logging.Metrics.Common;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Network.Retry;
using Sydenor.Backend.Network.Retry.Basic;
using Sydenor.Backend.Network.SignalR.SignalRProvider;
using Sydenor.Backend.Network.Zeroconf;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.NetworkChecking.Services;
using Sydenor.Backend.PlatformSpecific;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.Backend.Sys.Url;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Updater;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Basic;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.UI.Sys.AppCommand;
using Sydenor.UI.Sys.RemoteAnalytics;
using Sydenor.UI.Sys.RemoteAnalytics.Basic;
using Sydenor.UI.Sys.StateMachine;
using Sydenor.UI.Sys.Url;
using Sydenor.UI.Training.Monitoring;
using PeldaRia.Analytics;
using PeldaRia.Analytics.Common;
using PeldaRia.Analytics.Snowplow;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor
{
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class ContainerConfigurer : ContainerConfigurerBase
    {
        /// <summary>
        /// Set once in the constructor; Configure registers it as an instance and also passes it
        /// directly to UserContainer and the Snowplow publisher.
        /// </summary>
        private readonly IBuildConfig buildConfig;
        /// <summary>
        /// Static logger, so it can also be used from the static helpers below.
        /// </summary>
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger(typeof(ContainerConfigurer));

        /// <summary>
        /// Only stores the build config; nothing is registered until Configure runs.
        /// </summary>
        public ContainerConfigurer(IBuildConfig config)
        {
            buildConfig = config;
        }

        public override void Configure(SimpleContainer container)
        {
            // In SimpleContainer, Instance registers this exact object under its static type, and
            // Singleton creates one object lazily on first request. Handler runs its factory on
            // every resolution, and PerRequest builds a new object each time.
            container.Instance(buildConfig);
            // Runs before everything else. UsePlatform resolves PlatformMethods during
            // registration, and a platform outside the switch throws here, so nothing else is
            // registered.
            ConfigurePlatform(container);
            // Needs to be registered here because the MetricManager a few lines down reads IClock
            // through the static IoC locator.
            container.Instance(Clock.ClockInstance);
            Log.Info("Configuring app backend - version: {Version}.{BuildNumber}", AppConfig.Version, buildConfig.BuildNumber);
            // Resolved now rather than on demand, so IEventAggregator has to be resolvable before
            // Configure runs. The same aggregator goes to UserContainer and the OAuth token
            // service.
            var eventAggregator = container.GetInstance<IEventAggregator>();
            // Built by hand from the metadata and logging managers. Its StorageManager wraps a
            // DummyMetricManager and is a separate object from the IStorageManager singleton
            // registered below.
            var metricManager = new MetricManager(container.GetInstance<ILoggingMetadataManager>(), container.GetInstance<ILoggingManager>(), new StorageManager(new DummyMetricManager()), IoC.Get<IClock>());
            container.Singleton<IMpLogger, MpCommonLogger>();
            container.Singleton<IMultiplayerDataManager, MultiplayerDataManager>();
            // Created eagerly with the metric manager built above. Because it goes in as an
            // instance, every UserContainer or IUserContainer lookup returns this one object.
            var userContainer = new UserContainer(eventAggregator, buildConfig, metricManager);
            container.Instance(userContainer);
            // Forwards the interface to the concrete instance instead of registering a second
            // UserContainer.
            container.Handler<IUserContainer>(x => x.GetInstance<UserContainer>());
            // The factory runs on each resolution; the container does not cache whatever
            // DeviceEnvironment.GetInstance returns.
            container.Handler<IDeviceEnvironment>(x => DeviceEnvironment.GetInstance());
            container.Instance<IMetricManager>(metricManager);
            container.Singleton<IStorageManager, StorageManager>();
            container.Singleton<IFeatureFlagManager, FeatureFlagManager>();
            // The older interface's callers get the same flag manager.
            container.Handler<IFeatureManager>(x => (IFeatureManager)x.GetInstance<IFeatureFlagManager>());
            container.Singleton<LargeFilesStorageManager>();
            container.Singleton<AppSettingsManager>();
            container.Singleton<ARManager>();
            container.Singleton<RouteVideoManager>();
            container.Singleton<TrainerManager>();
            container.Singleton<RefreshManager>();

            // The receiver is created immediately and registered under the static type
            // CreateReceiver returns. Quitting looks it up as IDeepLinkReceiver and disposes it
            // only if it is IDisposable.
            container.Instance(DeepLinkReceiverFactory.CreateReceiver());
            container.Singleton<IDeepLinkResolver, SydenorDeepLinkResolver>();
            container.Singleton<DeepLinkProcessor>();
            // Registered before the server time provider, because the debug branch below resolves
            // ITimeSynchronizer through IoC straight away.
            container.Instance(TimeSynchronizerFactory.CreateDefault());

            // A configured debug offset swaps in an eagerly built provider that applies that many
            // seconds; otherwise the plain NTP provider is created lazily. Start registers either
            // one with RefreshManager only if it implements IRefreshable.
            if (AppConfig.DebugTimeProviderOffsetSeconds.HasValue)
            {
                container.Instance<IServerDateTimeProvider>(new NtpServerDateTimeProviderWithOffset(AppConfig.DebugTimeProviderOffsetSeconds.Value, IoC.Get<IEventAggregator>(), IoC.Get<ITimeSynchronizer>()));
            }
            else
            {
                container.Singleton<IServerDateTimeProvider, NtpServerDateTimeProvider>();
            }

            container.Singleton<IAppStateMachine, AppStateMachine>();

            container.Singleton<ISydenorCacheBuilderFactory, BasicSydenorCacheBuilderFactory>();
            container.Singleton<IViewAnalyticDataFactory, ViewAnalyticDataFactory>();
            // PerRequest, so each consumer gets its own frame-rate monitor instead of sharing
            // state.
            container.PerRequest<ITrainingFrameRateMonitoring, TrainingFrameRateMonitoring>();
            container.Singleton<IPerformanceAnalyticsManager, PerformanceAnalyticsManager>();

            container.Singleton<ICancellationSourceProvider, CancellationSourceProvider>();
            // One CancellationManager serves both interfaces below, so tokens handed out through
            // ICancellationTokenProvider are governed by the object Quitting disposes. It needs
            // ICancellationSourceProvider, registered on the previous line.
            var cancellationManager = new CancellationManager(container.GetInstance<ICancellationSourceProvider>());
            container.Instance<ICancellationManager>(cancellationManager);
            container.Instance<ICancellationTokenProvider>(cancellationManager);
            container.Singleton<IHttpClientFactory, HttpClientFactory>();
            container.Singleton<IHttpRequestManager, HttpRequestManager>();
            container.Singleton<IRetryPolicyFactory, BasicRetryPolicyFactory>();
            
            // Built once and captured by every client handler below, so all clients share the same
            // host, logger and JSON functions.
            var bffOptions = CreateBffOptions();

            // Each BFF client registration is a Handler. Every resolution builds a fresh client
            // from the IHttpRequestManager singleton and the shared options, so consumers that
            // need one client should keep the instance they receive.
            container.Handler<IBffChallengeClient>(simpleContainer => BffClientFactory.CreateChallengeClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffFriendsClient>(simpleContainer => BffClientFactory.CreateFriendsClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffEventsClient>(simpleContainer => BffClientFactory.CreateEventsClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffNotificationsClient>(simpleContainer => BffClientFactory.CreateNotificationsClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffGlobalChallengeClient>(simpleContainer => BffClientFactory.CreateGlobalChallengeClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffLongTermChallengeClient>(simpleContainer => BffClientFactory.CreateLongTermChallengeClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffWorkoutsClient>(simpleContainer => BffClientFactory.CreateWorkoutsClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffTrainingPlansClient>(simpleContainer => BffClientFactory.CreateTrainingPlansClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffUserClient>(simpleContainer => BffClientFactory.CreateUserClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffMultiplayerDataClient>(simpleContainer => BffClientFactory.CreateMultiplayerDataClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffActivityClient>(simpleContainer => BffClientFactory.CreateActivityClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffRoutesClient>(simpleContainer => BffClientFactory.CreateRoutesClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffMiscClient>(simpleContainer => BffClientFactory.CreateMiscClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffAchievementClient>(simpleContainer => BffClientFactory.CreateAchievementClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffContentClient>(simpleContainer => BffClientFactory.CreateContentClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffRecommendationClient>(simpleContainer => BffClientFactory.CreateRecommendationClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffLoadingScreensClient>(simpleContainer => BffClientFactory.CreateLoadingScreensClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffCareerClient>(simpleContainer => BffClientFactory.CreateCareerClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffWalletClient>(simpleContainer => BffClientFactory.CreateWalletClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffQuestsClient>(simpleContainer => BffClientFactory.CreateQuestsClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffAvatarClient>(simpleContainer => BffClientFactory.CreateAvatarClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffPersonalRecordsClient>(simpleContainer => BffClientFactory.CreatePersonalRecordsClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffTermsOfServiceClient>(simpleContainer => BffClientFactory.CreateTermsOfServiceClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffWeeklyGoalsClient>(simpleContainer => BffClientFactory.CreateWeeklyGoalsClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffRateBoxClient>(simpleContainer => BffClientFactory.CreateRateBoxClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffTrainingCalendarClient>(simpleContainer => BffClientFactory.CreateTrainingCalendarClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffSubscriptionClient>(simpleContainer => BffClientFactory.CreateSubscriptionClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffTrialChallengeClient>(simpleContainer => BffClientFactory.CreateTrialChallengeClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffFeatureFlagClient>(simpleContainer => BffClientFactory.CreateFeatureFlagsClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));
            container.Handler<IBffTutorialRideClient>(simpleContainer => BffClientFactory.CreateTutorialRideClient(simpleContainer.GetInstance<IHttpRequestManager>(), bffOptions));

            // These three are registered before the OAuth service below because its constructor
            // resolves two of them immediately.
            container.Singleton<ICurrentDateTimeProvider, RealDateTimeProvider>();
            container.Singleton<IJwtTokenProvider, JwtTokenProvider>();
            container.Singleton<IJwtTokenDataProvider, JwtTokenDataProvider>();

            // Built eagerly and registered under both token interfaces, so login state and token
            // lookups go through one object. Start also adds it to RefreshManager through
            // IOAuthTokenService.
            var authTokenClient = new SydenorOAuthTokenService(eventAggregator, container.GetInstance<ICurrentDateTimeProvider>(), container.GetInstance<IJwtTokenDataProvider>());
            container.Instance<IOAuthTokenService>(authTokenClient);
            container.Instance<IOAuthTokenProvider>(authTokenClient);

            container.Instance<IPlatformProvider>(PlatformProvider.Current);
            // Resolving these here makes the token service and the HTTP request manager singleton
            // exist before the URL composers are built.
            var authTokenProvider = container.GetInstance<IOAuthTokenProvider>();
            var httpRequestManger = container.GetInstance<IHttpRequestManager>();
            // The riders-portal and account-portal composers share the same request manager and
            // token provider; the public-site composer needs neither.
            container.Instance(new SydenorUrlProvider(new SydenorComUrlComposer(), new RidersPortalUrlComposer(httpRequestManger, authTokenProvider), new AccountPortalUrlComposer(httpRequestManger, authTokenProvider)));
            container.Singleton<IUrlOpener, SydenorUrlOpener>();
            container.Singleton<IClientSecretContainer, ClientSecretContainer>();
            container.Singleton<IOauthTokenOperationDataFactory, OauthTokenOperationDataFactory>();
            container.Singleton<ILoginManager, LoginManager>();
            container.Singleton<IUserProfileManager, BasicUserProfileManager>();
            // Fully qualified because the BestHTTP SignalR authentication interface is registered
            // under its library type.
            container.Singleton<BestHTTP.SignalRCore.IAuthenticationProvider, SignalRAuthenticationProvider>();
            container.Singleton<GlobalDeviceSetsDao>();
            container.Singleton<INetServiceBrowserFactory, NetServiceBrowserFactory>();
            container.Singleton<LogOnceManager>();
            container.Singleton<VersionUpdateInfoDao>();
            container.Singleton<AppVersionManager>();
            container.Singleton<I18nUpdateManager>();
            container.Singleton<IAppCommandDispatcher, AppCommandDispatcher>();
            container.Singleton<IApiCheckingService, HeadHttpRequestApiCheckingService>();
            container.Singleton<INetworkCheckingManager, NetworkCheckingManager>();
            container.Singleton<IAvatarPartsManager, AvatarPartsManager>();

            // The analytics singletons are registered first because the Snowplow publisher below
            // resolves its config, processor, subject factory, session manager and event pool
            // straight away.
            container.Singleton<IAnalyticConfig, BasicAnalyticConfig>();
            container.Singleton<IAnalyticEventManager, AnalyticEventManager>();
            container.Singleton<IUiAnalyticsManager, UiAnalyticsManager>();
            container.Singleton<ISnowplowContextFactory, BasicSnowplowContextFactory>();
            container.Singleton<ISnowplowUserSubjectFactory, BasicSnowplowUserSubjectFactory>();
            container.Singleton<IAnalyticDataRegistration, BasicAnalyticDataRegistration>();
            container.Singleton<ISydenorAnalyticDataRegistration, BasicSydenorAnalyticDataRegistration>();
            container.Singleton<ISnowplowEventProcessor, SnowplowEventProcessor>();
            container.Singleton<ISnowplowUserSessionManager, SnowplowUserSessionManager>();
            container.Singleton<ITrainingAnalyticsManager, TrainingAnalyticsManager>();
            container.Singleton<ILoginAnalyticsEventManager, LoginAnalyticsEventManager>();
            container.Singleton<ISensorAnalyticsManager, SensorAnalyticsManager>();
            container.Singleton<IRemoteControlControllerFactory, RemoteControlControllerFactory>();
            container.Singleton<IAnalyticEventPool, AnalyticEventPool>();
            container.Singleton<IAnalyticContextPool, AnalyticContextPool>();
            container.Singleton<IHealthActivityManager, HealthActivityManager>();

            // With no endpoint configured, this method registers no IAnalyticEventPublisher at
            // all. Quitting's null-conditional Dispose skips the call when resolution gives back
            // null.
            if (String.IsNullOrEmpty(AppConfig.SnowplowEndpoint))
            {
                Log.Warn("Snowplow endpoint is not defined ");
            }
            else
            {
                try
                {
                    // Resolving the dependencies and running the constructor both happen inside
                    // the try, so a failure in either one falls through to the dummy publisher.
                    var snowplowPublisher = new SnowplowAnalyticEventPublisher(container.GetInstance<IAnalyticConfig>(), buildConfig,
                        container.GetInstance<ISnowplowEventProcessor>(),
                        container.GetInstance<ISnowplowUserSubjectFactory>(),
                        container.GetInstance<ISnowplowUserSessionManager>(),
                        container.GetInstance<IAnalyticEventPool>());
                    container.Instance(snowplowPublisher);
                    // The handler returns the captured instance, so every IAnalyticEventPublisher
                    // lookup gets the same publisher even though Handler runs on each call.
                    container.Handler<IAnalyticEventPublisher>(c => snowplowPublisher);
                    Log.Info("Snowplow is working");
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Snowplow init failed, cause: {Message}", e.Message);
                    // The fallback keeps IAnalyticEventPublisher resolvable after a failed
                    // Snowplow setup, so analytics calls still have a publisher to go to.
                    var dummyPublisher = new DummyAnalyticEventPublisher(container.GetInstance<IAnalyticEventPool>());
                    container.Instance(dummyPublisher);
                    container.Handler<IAnalyticEventPublisher>(c => dummyPublisher);
                }
            }

            // Called last, after every other registration in this method has been made.
            userContainer.AddHandlers(container);
        }

        /// <summary>
        /// Internal and static, so the options can be built without a container.
        /// </summary>
        internal static BffClientOptions CreateBffOptions()
        {
            // With SendFirebaseUidViaHeader false, the client does not put that id in a request
            // header.
            return new BffClientOptions()
            {
                BffUrlHost = AppConfig.BffApiUrl.ToString(),
                SendFirebaseUidViaHeader = false,
                Logger = new BffClientLogger(),
                DeserializationFunc = (jsonStream, type) => {
                    // New options, with their converters, are built on every deserialization call.
                    // Lookups ignore the case of property names, so a JSON "eventId" maps to a
                    // property EventId.
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };
                    // Custom converters for events, notifications and the two content-provider
                    // response shapes; they apply only to deserialization.
                    options.Converters.Add(new EventsBffResponseDeserializer());
                    options.Converters.Add(new NotificationsBffResponseDeserializer());
                    options.Converters.Add(new Sydenor.Backend.ContentProvider.Api.ContentProviderBffResponseDeserializer());
                    options.Converters.Add(new Sydenor.Backend.ContentProvider.Api.ContentContractDataBffResponseDeserializer());
                    // Numbers may arrive quoted: "42" reads into an int as 42. Literals such as
                    // "NaN" or "Infinity" read into floating-point fields.
                    options.NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString |
                                             System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals;
                    // Deserializes the stream as the runtime type the client asks for.
                    return JsonSerializer.Deserialize(jsonStream, type, options);
                },
                SerializationFunc = (obj) => JsonSerializer.Serialize(obj)
            };
        }

        /// <summary>
        /// Runs against the services registered in Configure; any GetInstance here for a type
        /// Configure did not register would not yield that service.
        /// </summary>
        public override void Start(SimpleContainer container)
        {
            var appSettingsManager = container.GetInstance<AppSettingsManager>();
            // Settings are initialized before SetInitialLanguage, which reads and writes them.
            appSettingsManager.Init();
            MediaCache.Init();
            UpdateHelper.CheckAppVersionChanged();
            // Language is set before platform, AR and route-video initialization, and before any
            // manager is registered for refresh.
            SetInitialLanguage(appSettingsManager);
            // Resolves the platform singleton UsePlatform already created during Configure, so
            // this initializes that same object.
            container.GetInstance<PlatformMethods>().Init();
            container.GetInstance<ARManager>().Init();
            container.GetInstance<RouteVideoManager>().Init();
            var refreshManager = container.GetInstance<RefreshManager>();
            // Each registered object is afterwards driven by RefreshManager; these four are added
            // unconditionally.
            refreshManager.Register(container.GetInstance<UserContainer>());
            refreshManager.Register(container.GetInstance<I18nUpdateManager>());
            refreshManager.Register(container.GetInstance<INetworkCheckingManager>());
            refreshManager.Register(container.GetInstance<IOAuthTokenService>());
            // The pattern match adds the server time provider only when the chosen implementation
            // supports refreshing, and does nothing otherwise.
            if (container.GetInstance<IServerDateTimeProvider>() is IRefreshable refreshableServerDateTimeProvider)
            {
                refreshManager.Register(refreshableServerDateTimeProvider);
            }
        }

        public override void Quitting(SimpleContainer container)
        {
            // RefreshManager goes first, ahead of the user container, token service and other
            // objects Start registered with it.
            container.GetInstance<RefreshManager>().Dispose();
            container.GetInstance<RouteVideoManager>().Dispose();
            (container.GetInstance<IDeepLinkReceiver>() as IDisposable)?.Dispose();
            (container.GetInstance<IHealthAdapter>() as IDisposable)?.Dispose();
            // Clears the user container's contents rather than disposing it.
            container.GetInstance<UserContainer>().RemoveAll();
            // Disposing the shared CancellationManager also covers the ICancellationTokenProvider
            // registration, since both point to the one object.
            container.GetInstance<ICancellationManager>().Dispose();
            // The HTTP client factory is disposed after the managers that use it above.
            container.GetInstance<IHttpClientFactory>().Dispose();
            container.GetInstance<IFeatureFlagManager>().Dispose();
            // The null-conditional covers the case where no publisher was registered because the
            // Snowplow endpoint was empty.
            container.GetInstance<IAnalyticEventPublisher>()?.Dispose();
        }

        /// <summary>
        /// Maps the Unity runtime to a PlatformMethods implementation; editor and player builds
        /// share one branch on macOS and on Windows.
        /// </summary>
        private static void ConfigurePlatform(SimpleContainer container)
        {
            switch (Platform.RuntimePlatform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    UsePlatform<MacPlatformMethods>(container);
                    break;
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    UsePlatform<WindowsPlatformMethods>(container);
                    break;
                // iOS and tvOS also register a MAC-address based device id provider; the other
                // branches register none here.
                case RuntimePlatform.IPhonePlayer:
                    container.Singleton<IDeviceIdProvider, MacAddressDeviceIdProvider>();
                    UsePlatform<IOSPlatformMethods>(container);
                    break;
                case RuntimePlatform.Android:
                    UsePlatform<AndroidPlatformMethods>(container);
                    break;
                case RuntimePlatform.tvOS:
                    container.Singleton<IDeviceIdProvider, MacAddressDeviceIdProvider>();
                    // Only tvOS gets a storage manager for UserDao, resolved through IoC, so
                    // KeyValueStorageManager must already be resolvable at this point. The other
                    // branches pass null.
                    UsePlatform<TVOSPlatformMethods>(container, IoC.Get<KeyValueStorageManager>());
                    break;
                default:
                    // Any other runtime, for example a Linux player, throws and stops Configure.
                    throw new InvalidOperationException("Unsupported platform: " + Platform.RuntimePlatform);
            }
            // Every supported platform gets the dummy health adapter; Quitting disposes it only if
            // it is IDisposable.
            container.Singleton<IHealthAdapter, DummyHealthAdapter>();
        }

        /// <summary>
        /// Registers T as the PlatformMethods singleton and a UserDao factory, and passes the
        /// optional storage through to UserDao.
        /// </summary>
        private static void UsePlatform<T>(SimpleContainer container, IStorageManager storage = null) where T : PlatformMethods
        {
            container.Singleton<PlatformMethods, T>();

            // Resolving here creates the platform singleton during configuration, so T's
            // constructor runs before most services are registered. The version string is read
            // once and captured.
            var version = container.GetInstance<PlatformMethods>().GetApplicationVersionWithBuild();
            // A new UserDao is built on each resolution, always with the version captured above
            // and the storage given to this call.
            container.Handler<UserDao>(x => new UserDao(version, storage));
        }

        /// <summary>
        /// Applies the stored fallback language to I18n, then writes I18n's resulting language back
        /// to settings.
        /// </summary>
        private static void SetInitialLanguage(AppSettingsManager settings)
        {
            var langCode = settings.Load().LocalFallbackLanguage;
            I18n.Instance.SetLang(langCode);
            
            // Saves I18n.Instance.Lang rather than langCode, so if SetLang changes or replaces the
            // stored code, settings end up holding the language I18n actually uses.
            settings.Save(data => data.LocalFallbackLanguage = I18n.Instance.Lang);
        }
    }
}
