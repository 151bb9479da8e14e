/*
 * Builds the dependency container for a multiplayer test tool that runs only on Windows or macOS
 * editors and players. Configure registers services in an order that matters, because several are
 * resolved or built by hand while registration is still running: the platform methods, the event
 * aggregator, the cancellation manager and the OAuth token service. Start then initialises
 * settings and platform methods. Quitting disposes the cancellation manager and the HTTP client
 * factory. User-scoped services come from MultiplayerTestToolUserContainer, whose handlers resolve
 * to null until its Configure is given a user profile.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Caliburn.Micro;
using JetBrains.Annotations;
using Newtonsoft.Json;
using NLog;
using Sydenor.Backend.Api;
using Sydenor.Backend.Auth;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.CloudSave;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Device;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Jwt;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Logging.Metrics;
using Sydenor.Backend.Logging.Metrics.Common;
using Sydenor.Backend.PlatformSpecific;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Clocks;
using UnityEngine;

namespace Sydenor.Backend
{
    public class MultiplayerTestToolContainerConfigurer : ContainerConfigurerBase
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger(typeof(ContainerConfigurer));
        
        /// <summary>
        /// Build settings from the caller; they are registered first so later services can resolve
        /// them, and their build number is logged.
        /// </summary>
        private readonly IBuildConfig buildConfig;

        public MultiplayerTestToolContainerConfigurer(IBuildConfig config)
        {
            buildConfig = config;
        }

        public override void Configure(SimpleContainer container)
        {
            container.Instance(buildConfig);
            
            // Runs before everything else, so an unsupported platform throws before other services
            // are registered. It also constructs PlatformMethods at once to read the app version.
            ConfigurePlatform(container);

            // Clocks
            container.Instance<IClock>(Clock.ClockInstance);

            // A singleton, so the instance resolved at the end of Configure to add handlers is the
            // same one every later resolve of IUserContainer returns.
            container.Singleton<IUserContainer, MultiplayerTestToolUserContainer>();
            
            Log.Info("Configuring MPTT - version: {Version}.{BuildNumber}", AppConfig.Version, buildConfig.BuildNumber);
            
            // Resolved here rather than injected because the token service below is built by hand
            // and takes it as a constructor argument.
            var eventAggregator = container.GetInstance<IEventAggregator>();

            // Logging
            container.Singleton<MPCommon.Loggers.IMpLogger, MpCommonLogger>();
            
            // Starts from the shared options built by ContainerConfigurer, then points them at a
            // fixed host and has the uid sent in a request header.
            var bffClientOptions = ContainerConfigurer.CreateBffOptions();
            bffClientOptions.BffUrlHost = "https://api.bff-host.example/arapp-bff";
            bffClientOptions.SendFirebaseUidViaHeader = true;

            container.Instance(bffClientOptions);

            container.Handler<IDeviceEnvironment>(x => DeviceEnvironment.GetInstance());

            container.Instance<IMetricManager>(new DummyMetricManager());
            container.Singleton<IStorageManager, StorageManager>();
            container.Singleton<IFeatureManager, LaunchDarklyFeatureFlagManager>();
            container.Singleton<LargeFilesStorageManager>();
            // Settings
            container.Singleton<AppSettingsManager>();

            // Cancellation
            container.Singleton<ICancellationSourceProvider, CancellationSourceProvider>();
            // Built eagerly from the provider registered on the line above. The one object is then
            // registered under both interfaces, so both resolve to the same instance.
            var cancellationManager = new CancellationManager(container.GetInstance<ICancellationSourceProvider>());
            container.Instance<ICancellationManager>(cancellationManager);
            container.Instance<ICancellationTokenProvider>(cancellationManager);

            // Http stuff
            container.Singleton<IHttpClientFactory, HttpClientFactory>();
            container.Singleton<HttpRequestManager>();
            container.Singleton<IClientSecretContainer, ClientSecretContainer>();
            container.Singleton<ApiManager>();
            
            container.Singleton<ICurrentDateTimeProvider, RealDateTimeProvider>();

            container.Singleton<IAuthAdapter, SydenorAuthAdapter>();
            container.Singleton<IJwtTokenProvider, JwtTokenProvider>();
            container.Singleton<IJwtTokenDataProvider, JwtTokenDataProvider>();
            
            // Built by hand, so ICurrentDateTimeProvider and IJwtTokenDataProvider must be
            // registered before this point. The single instance then backs both IOAuthTokenService
            // and IOAuthTokenProvider.
            var tokenService = new SydenorOAuthTokenService(
                eventAggregator,
                container.GetInstance<ICurrentDateTimeProvider>(),
                container.GetInstance<IJwtTokenDataProvider>()
            );

            container.Instance<IOAuthTokenService>(tokenService);
            container.Instance<IOAuthTokenProvider>(tokenService);

            container.Singleton<ILoginManager, LoginManager>();
            container.Singleton<LogOnceManager>();

            // Must come last. It registers handlers that read the user container's entries at
            // resolve time, so ICloudSaveManager and IUserSettingsManager resolve to null until
            // that container's Configure has run.
            container
                .GetInstance<IUserContainer>()
                .AddHandlers(container);
        }

        public override void Start(SimpleContainer container)
        {
            // Called after Configure. Both services are singletons, so Init acts on the same
            // instances other services already received.
            container.GetInstance<AppSettingsManager>().Init();
            container.GetInstance<PlatformMethods>().Init();
        }

        public override void Quitting(SimpleContainer container)
        {
            // Both are single registered instances, so this disposes the very objects every
            // consumer was given.
            container.GetInstance<ICancellationManager>().Dispose();
            container.GetInstance<IHttpClientFactory>().Dispose();
        }

        private static void ConfigurePlatform(SimpleContainer container)
        {
            // Each Windows or macOS runtime, editor or player, maps to its platform methods class.
            // Any other platform throws InvalidOperationException, which aborts Configure.
            switch (Platform.RuntimePlatform)
            {
                case RuntimePlatform.WindowsEditor: 
                case RuntimePlatform.WindowsPlayer:
                    UsePlatform<WindowsPlatformMethods>(container);
                    break;
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                    UsePlatform<MacPlatformMethods>(container);
                    break;
                default:
                    throw new System.InvalidOperationException("Unsupported platform: " + Platform.RuntimePlatform);
            }
        }

        private static void UsePlatform<T>(SimpleContainer container, IStorageManager storage = null) where T : PlatformMethods
        {
            // PlatformMethods is resolved right after registration, which creates the singleton
            // during configuration. T's constructor can therefore use only services registered by
            // then; from this class that is just the build config.
            container.Singleton<PlatformMethods, T>();

            var version = container.GetInstance<PlatformMethods>().GetApplicationVersionWithBuild();
            
            // The version is captured once here, so every UserDao this handler creates gets the
            // same version string.
            container.Handler<UserDao>(x => new UserDao(version, storage));
        }
    }
    
    /// <summary>
    /// Holds user-scoped services in a type-keyed dictionary and exposes them to the container
    /// through handlers. Its readiness flags are always true and MandatoryDataInit completes at
    /// once with true, so nothing has to load before use.
    /// </summary>
    [UsedImplicitly]
    public class MultiplayerTestToolUserContainer : IUserContainer, IUserMandatoryDataLoader
    {
        /// <summary>
        /// Keyed by service interface type. Every read and write locks this dictionary, so
        /// concurrent Set and Get calls don't interleave.
        /// </summary>
        private readonly Dictionary<Type, object> entries = new Dictionary<Type, object>();

        public Task<bool> MandatoryDataInit(CancellationToken ct)
        {
            return Task.FromResult(true);
        }

        public bool MandatoryDataReady => true;
        public bool IsConfigured => true;

        public void AddHandlers(SimpleContainer container)
        {
            AddHandler<ICloudSaveManager>(container);
            AddHandler<IUserSettingsManager>(container);
        }

        public void Configure(IUserProfile user, IFeatureFlagManager featureFlagManager = null)
        {
            // The same CloudSaveManager is stored and passed to UserSettingsManager, so both
            // services share it. Calling Configure again replaces both entries with new instances.
            var cloudSaveManager = new CloudSaveManager(IoC.Get<IBffUserClient>());
            
            Set<ICloudSaveManager>(cloudSaveManager);
            Set<IUserSettingsManager>(new UserSettingsManager(
                user,
                IoC.Get<UserDao>(),
                IoC.Get<HttpRequestManager>(),
                IoC.Get<PlatformMethods>(),
                cloudSaveManager
            ));
        }

        void Set<TService>(TService impl)
        {
            lock (entries)
            {
                // Indexer assignment overwrites an existing entry rather than throwing on a
                // duplicate key.
                entries[typeof(TService)] = impl;
            }
        }
        
        void AddHandler<TService>(SimpleContainer container)
        {
            // The dictionary is read on each resolve, not at registration, so a resolve returns
            // whatever was last set for TService, or null before Configure.
            container.Handler<TService>(c => Get<TService>());
        }
        
        public void Init()
        {
            // Not implemented
        }
        
        public T Get<T>()
        {
            // Casting the null from a missing entry works for reference types; for a value type T
            // the unboxing throws NullReferenceException.
            return (T)Get(typeof(T));
        }
        
        object Get(Type type)
        {
            lock (entries)
            {
                // Yields null when the type has never been set.
                return entries.GetValueOrDefault(type);
            }
        }
        
        public void LogoutAll()
        {
            // Not implemented
        }

        public void RemoveAll()
        {
            // Not implemented
        }
    }
}
