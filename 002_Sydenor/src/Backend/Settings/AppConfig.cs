/*
 * Exposes the app's configuration as static properties over one shared ConfigParser. Load fills
 * that parser from built-in strings, a bundled resource and up to two ini files on disk. No
 * property caches anything: each read asks the parser again, so a value reflects whatever the
 * parser holds at that moment, and Load has to run before properties give loaded values. Many
 * debug and test switches are gated by BuildConfig.IsDebug, so release builds get null, false or
 * NaN whatever the files contain. Load ends by copying two flags into the static settings of other
 * libraries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NLog;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Settings;
using MPCommon;
using MPCommon.Messages;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;

namespace Sydenor.Backend.Settings
{
    public static class AppConfig
    {
        /// <summary>
        /// Name of the bundled resource that Load parses into the ReleaseResource section, after
        /// the two built-in strings and before the ini files.
        /// </summary>
        public const string SydenorIniResourcesFileName = "rouvyini";

        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private static readonly ILogger AnalyticsLog = SydenorLogger.GetLogger(LoggerName.Analytics);
        /// <summary>
        /// Debug builds look for a different ini file name than release builds, in both locations
        /// below.
        /// </summary>
        private static readonly string SydenorIniFileName = BuildConfig.IsDebug ? "sydenor_debug.ini" : "sydenor.ini";
        /// <summary>
        /// Ini file under the application data folder, which Load parses on every platform.
        /// </summary>
        private static readonly string FileName = Path.Combine(BuildConfig.ApplicationDataPath, SydenorIniFileName);

        /// <summary>
        /// Second ini file looked for in Unity's streaming assets folder; Load skips it on Android.
        /// </summary>
        private static readonly string FileNameStreaming =
            Path.Combine(Application.streamingAssetsPath, SydenorIniFileName);

        /// <summary>
        /// The single parser behind every property here and in DebugLog; Load, LoadForTests and
        /// Clear all act on this one instance.
        /// </summary>
        private static readonly ConfigParser ConfigParser = new ConfigParser();
        /// <summary>
        /// Fetched on each use rather than stored, so the debug gates below read whatever instance
        /// GetInstance returns at that moment.
        /// </summary>
        private static BuildConfig BuildConfig => BuildConfig.GetInstance();
        
        /// <summary>
        /// Plain string settings return whatever the parser holds for the key; what a missing key
        /// gives is decided by the parser.
        /// </summary>
        public static string ClientId => ConfigParser.GetValue("ClientId");
        public static string ClientSecret => ConfigParser.GetValue("ClientSecret");
        public static string EmailCheckApiKey => ConfigParser.GetValue("EmailCheckApiKey");
        /// <summary>
        /// The Google web sign-in's client; no configuration here holds them, so they read empty.
        /// </summary>
        public static string FirebaseGoogleClientId => ConfigParser.GetValue("FirebaseGoogleClientId");
        public static string FirebaseGoogleClientSecret => ConfigParser.GetValue("FirebaseGoogleClientSecret");
        /// <summary>
        /// Joined under the application data path, so the built-in value "data" gives a "data"
        /// folder there. If the ini supplies a rooted path, Path.Combine returns that path alone
        /// and ignores the first part.
        /// </summary>
        public static string DataDir => Path.Combine(BuildConfig.ApplicationDataPath, ConfigParser.GetValue("DataDir"));
        /// <summary>
        /// Returns exactly the same path as DataDir; Load logs both values.
        /// </summary>
        public static string LargeDataDir => DataDir;
        /// <summary>
        /// Each Uri property builds a new Uri on every read. A value that isn't an absolute URI
        /// makes the constructor throw when the property is read, not during Load.
        /// </summary>
        public static Uri SydenorApiUrl => new Uri(ConfigParser.GetValue("SydenorApiUrl"));
        public static Uri NetworkCheckUrl => new Uri(ConfigParser.GetValue("NetworkCheckUrl"));

        [Obsolete(
            "Should be removed with removal of old activity upload. Do NOT use it for new features!"
        )]
        public static Uri ApiGatewayUrl => new Uri(ConfigParser.GetValue("ApiGatewayUrl"));

        public static Uri BffApiUrl => new Uri(ConfigParser.GetValue("BffApiUrl"));
        public static Uri AppControlCompAppHubUrl => new Uri(ConfigParser.GetValue("AppControlCompAppHubUrl"));
        public static Uri NrtcMainHubUrl => new Uri(ConfigParser.GetValue("NrtcMainHubUrl"));
        public static string CdnUrl => ConfigParser.GetValue("CdnUrl");
        public static string ForcedAssetBundlesUrl => ConfigParser.GetValue("ForcedAssetBundlesUrl");
        public static string SydenorComUrl => ConfigParser.GetValue("SydenorComUrl");
        public static string RidersPortalUrl => ConfigParser.GetValue("RidersPortalUrl");
        public static string AccountPortalUrl => ConfigParser.GetValue("AccountPortalUrl");
        public static string ImagesServiceUrl => ConfigParser.GetValue("ImagesServiceUrl");
        public static string GaUrl => ConfigParser.GetValue("GaUrl");
        /// <summary>
        /// Boolean keys go through GetBoolValue; how the stored text such as "true" maps to a bool
        /// is the parser's rule.
        /// </summary>
        public static bool CheckSubscription => ConfigParser.GetBoolValue("CheckSubscription");

        /// <summary>
        /// Honored only in debug builds. In release builds the &amp;&amp; short-circuits, so the
        /// key is never read and the result is false.
        /// </summary>
        public static bool IgnoreNumberOfDevicesCheck =>
            BuildConfig.IsDebug && ConfigParser.GetBoolValue("IgnoreNumberOfDevicesCheck");

        public static string UpdaterInstallerFileName => ConfigParser.GetValue("UpdaterInstallerFileName");
        public static string ImagesServiceSecretKey => ConfigParser.GetValue("ImagesServiceSecretKey");
        public static bool StorageNoCheckHash => ConfigParser.GetBoolValue("StorageNoCheckHash");
        public static bool StorageNiceJson => ConfigParser.GetBoolValue("StorageNiceJson");
        public static bool AlwaysRefreshFromApi => ConfigParser.GetBoolValue("AlwaysRefreshFromApi");
        public static bool AlwaysRefreshToken => ConfigParser.GetBoolValue("AlwaysRefreshToken");
        public static bool AlwaysSchedule => ConfigParser.GetBoolValue("AlwaysSchedule");
        public static bool ShowDebugBar => ConfigParser.GetBoolValue("ShowDebugBar");

        /// <summary>
        /// 36 hours is handed to the parser as the default for this key.
        /// </summary>
        public static double MaxTrainingDurationInHours =>
            ConfigParser.GetDoubleValue("MaxTrainingDurationInHours", 36d);

        public static string SystemLang => ConfigParser.GetValue("SystemLang");

        public static bool ForceShowMandatoryLoading => ConfigParser.GetBoolValue("ForceShowMandatoryLoading");

        public static bool DebugDeviceAdapter => ConfigParser.GetBoolValue("DebugDeviceAdapter");
        /// <summary>
        /// True when any of the three adapter flags is on. DebugDeviceAdapter feeds all three and
        /// DebugBleAll feeds the BLE one, so setting either of those alone makes this true.
        /// </summary>
        public static bool DebugAnyDeviceAdapter => DebugAntAdapter || DebugBleAdapter || DebugTgAdapter;
        public static bool DisableAntAdapter => ConfigParser.GetBoolValue("DisableAntAdapter");
        /// <summary>
        /// DebugDeviceAdapter acts as a master switch for the ANT, BLE and Tg adapter flags.
        /// </summary>
        public static bool DebugAntAdapter => DebugDeviceAdapter || ConfigParser.GetBoolValue("DebugAntAdapter");

        /// <summary>
        /// Master switch for the per-vendor and per-service BLE flags below; when it is true, each
        /// of them reads true regardless of its own key.
        /// </summary>
        public static bool DebugBleAll => ConfigParser.GetBoolValue("DebugBleAll");

        /// <summary>
        /// Three ways to turn this on: the device master switch, the BLE master switch, or its own
        /// key.
        /// </summary>
        public static bool DebugBleAdapter => DebugDeviceAdapter || DebugBleAll ||
                                              ConfigParser.GetBoolValue("DebugBleAdapter");

        public static bool DebugBleZwift => DebugBleAll || ConfigParser.GetBoolValue("DebugBleZwift");

        public static bool DebugBleHwInterface =>
            DebugBleAll || ConfigParser.GetBoolValue("DebugBleHwInterface");

        public static bool DebugBleDevice => DebugBleAll || ConfigParser.GetBoolValue("DebugBleDevice");

        public static bool DebugBleService => DebugBleAll || ConfigParser.GetBoolValue("DebugBleService");

        public static bool DebugBleCpService => DebugBleAll || ConfigParser.GetBoolValue("DebugBleCpService");

        public static bool DebugBleCscService => DebugBleAll || ConfigParser.GetBoolValue("DebugBleCscService");

        public static bool DebugBleFtms => DebugBleAll || ConfigParser.GetBoolValue("DebugBleFtms");

        public static bool DebugBleStages => DebugBleAll || ConfigParser.GetBoolValue("DebugBleStages");

        public static bool DebugBleTacx => DebugBleAll || ConfigParser.GetBoolValue("DebugBleTacx");

        public static bool DebugBleTechnogym => DebugBleAll || ConfigParser.GetBoolValue("DebugBleTechnogym");

        public static bool DebugBleWahoo => DebugBleAll || ConfigParser.GetBoolValue("DebugBleWahoo");

        public static bool DebugBleWattbike => DebugBleAll || ConfigParser.GetBoolValue("DebugBleWattbike");

        public static bool DisableBleAdapter => ConfigParser.GetBoolValue("DisableBleAdapter");

        public static bool DebugTgAdapter => DebugDeviceAdapter || ConfigParser.GetBoolValue("DebugTgAdapter");

        /// <summary>
        /// Priority lists come back as the raw stored strings; any splitting or ordering is up to
        /// the caller.
        /// </summary>
        public static string BleBikeControllablePriorities =>
            ConfigParser.GetValue("BleBikeControllablePriorities");

        public static string BleBikePowerPriorities => ConfigParser.GetValue("BleBikePowerPriorities");
        public static string BleBikeCadencePriorities => ConfigParser.GetValue("BleBikeCadencePriorities");
        public static string BleBikeSpeedPriorities => ConfigParser.GetValue("BleBikeSpeedPriorities");
        public static string BleHeartRatePriorities => ConfigParser.GetValue("BleHeartRatePriorities");

        public static string BleRunControllablePriorities =>
            ConfigParser.GetValue("BleRunControllablePriorities");

        public static string BleRunPowerPriorities => ConfigParser.GetValue("BleRunPowerPriorities");
        public static string BleRunCadencePriorities => ConfigParser.GetValue("BleRunCadencePriorities");
        public static string BleRunSpeedPriorities => ConfigParser.GetValue("BleRunSpeedPriorities");

        public static bool SetSourcesTogether => ConfigParser.GetBoolValue("SetSourcesTogether");

        public static bool DebugUserAuth => ConfigParser.GetBoolValue("DebugUserAuth");
        public static bool DebugMpCommon => ConfigParser.GetBoolValue("DebugMpCommon");

        /// <summary>
        /// Release builds get null without reading the key.
        /// </summary>
        public static string DebugMpEndpoint =>
            BuildConfig.IsDebug ? ConfigParser.GetValue("DebugMpEndpoint") : null;

        /// <summary>
        /// Release builds get null rather than 0, which keeps "no offset" distinct from an offset
        /// of zero seconds.
        /// </summary>
        public static int? DebugTimeProviderOffsetSeconds => BuildConfig.IsDebug
            ? ConfigParser.GetIntValue("DebugTimeProviderOffsetSeconds")
            : null;
        
        public static bool DebugNetworkController => ConfigParser.GetBoolValue("DebugNetworkController");

        public static bool DebugSignalR => ConfigParser.GetBoolValue("DebugSignalR");

        public static bool DebugApiOperation => ConfigParser.GetBoolValue("DebugApiOperation");

        public static bool DebugNetworkChecking => ConfigParser.GetBoolValue("DebugNetworkChecking");

        public static bool DebugCaching => ConfigParser.GetBoolValue("DebugCaching");

        public static bool DebugAvatar => ConfigParser.GetBoolValue("DebugAvatar");

        /// <summary>
        /// Read through GetIntValue, so the stored value is limited to int range before it widens
        /// to long.
        /// </summary>
        public static long AvatarAssetsTotalSize => ConfigParser.GetIntValue("AvatarAssetsTotalSize");

        public static bool DebugVideoPlayer => ConfigParser.GetBoolValue("DebugVideoPlayer");

        /// <summary>
        /// Release builds get null, not an empty set. In debug builds the key is parsed into a
        /// sorted set, with FeatureFlag.Unknown given to the parser alongside the key.
        /// </summary>
        public static SortedSet<FeatureFlag> FeatureFlags => BuildConfig.IsDebug
            ? ConfigParser.GetSortedSet<FeatureFlag>("FeatureFlags", FeatureFlag.Unknown)
            : null;

        /// <summary>
        /// The fake version replaces Unity's Application.version only when FakeCurrentVersion is
        /// non-null, and that can happen only in debug builds.
        /// </summary>
        public static string Version => FakeCurrentVersion ?? Application.version;

        public static string FakeCurrentVersion => BuildConfig.IsDebug
            ? ConfigParser.GetValue("FakeCurrentVersion")
            : null;

        public static string FakeLastRunVersion => BuildConfig.IsDebug
            ? ConfigParser.GetValue("FakeLastRunVersion")
            : null;

        /// <summary>
        /// Release builds always get null; debug builds parse the key as a
        /// ConnectionLimitationStatus.
        /// </summary>
        public static ConnectionLimitationStatus? FakeMultiplayerConnectionLimitation => BuildConfig.IsDebug
            ? ConfigParser.GetEnum<ConnectionLimitationStatus>("FakeMultiplayerConnectionLimitation")
            : null;

        public static int EditorFps => ConfigParser.GetIntValue("EditorFps");

        /// <summary>
        /// Needs both a debug build and the editor; both gates are checked before the key is read.
        /// </summary>
        public static bool SimulateInAppStore =>
            BuildConfig.IsDebug && BuildConfig.IsEditor && ConfigParser.GetBoolValue("SimulateInAppStore");

        /// <summary>
        /// NaN is both the release value and the debug default, so callers must test it with
        /// double.IsNaN, because any comparison with NaN is false.
        /// </summary>
        public static double ExperienceCoefficient => BuildConfig.IsDebug
            ? ConfigParser.GetDoubleValue("ExperienceCoefficient", Double.NaN)
            : Double.NaN;
        
        public static bool TrialChallengeDevMode => ConfigParser.GetBoolValue("TrialChallengeDevMode");

        // Production session metrics setup
        public static int MonitoringAppFramesPerSecond => ConfigParser.GetIntValue("MonitoringAppFramesPerSecond");
        public static int MonitoringVideoFramesIgnoreGap => ConfigParser.GetIntValue("MonitoringVideoFramesIgnoreGap");

        /// <summary>
        /// Picks one of three keys by build kind, tested in this order: editor or debug-build
        /// macro, then dev-build macro, else the plain key. A dev build running in the editor
        /// therefore reads DiagnosticsLevelDebug, because the first test wins. These tests use
        /// SystemConfig, not BuildConfig like the other gates.
        /// </summary>
        public static int DiagnosticsLevel
        {
            get
            {
                if (SystemConfig.IsEditor || SystemConfig.IsDebugBuildMacro)
                {
                    return ConfigParser.GetIntValue("DiagnosticsLevelDebug");
                } 
                
                if (SystemConfig.IsDevBuildMacro)
                {
                    return ConfigParser.GetIntValue("DiagnosticsLevelDev");
                }
                return ConfigParser.GetIntValue("DiagnosticsLevel");
            }
        }
        
        //Flyby
        public static double MinFlyByTimeInSeconds => ConfigParser.GetDoubleValue("MinFlyByTimeInSeconds", 300d);
        
        public static string DatadogApiKey => ConfigParser.GetValue("DatadogApiKey");

        public static bool LogHttpRequests => BuildConfig.IsDebug && ConfigParser.GetBoolValue("LogHttpRequests");

        /// <summary>
        /// Nullable so that "no platform set in the ini" stays distinct from any PlatformType
        /// value.
        /// </summary>
        public static PlatformType? EditorPlatformType =>
            ConfigParser.GetEnum<PlatformType>(ConfigKeys.EditorPlatformType);

        /// <summary>
        /// True on a tvOS device, or in the editor when EditorPlatformType names TvOS, so the
        /// editor can behave as tvOS.
        /// </summary>
        public static bool TvOsOrEditorTvOs => Platform.IsTvOs ||
                                               (Application.isEditor && EditorPlatformType == PlatformType.TvOS);

        public static bool ForceSimulatorEnabledOnStartUp =>
            BuildConfig.IsDebug && ConfigParser.GetBoolValue("ForceSimulatorEnabledOnStartUp");

        public static DateTime? OverrideLastFtpTestDate =>
            BuildConfig.IsDebug
                ? ConfigParser.GetDateTimeValue(ConfigKeys.OverrideLastFtpTestDate)
                : null;

        /// <summary>
        /// Exact negation of TvOsOrEditorTvOs, so an editor set to tvOS also reports that no
        /// external browser is available.
        /// </summary>
        public static bool CanUseExternalBrowser => !TvOsOrEditorTvOs;

        /// <summary>
        /// The caller's default is passed to the parser together with the key; the two interval
        /// methods below follow the same pattern.
        /// </summary>
        public static int NumberOfApiCheckingAttempts(int defaultValue) =>
            ConfigParser.GetIntValue("NumberOfApiCheckingAttempts", defaultValue);

        public static int NetworkReachabilityCheckingInterval(int defaultValue) =>
            ConfigParser.GetIntValue("NetworkReachabilityCheckingInterval", defaultValue);


        public static int ApiCheckingInterval(int defaultValue) =>
            ConfigParser.GetIntValue("ApiCheckingInterval", defaultValue);


        /// <summary>
        /// Uses Uri's relative resolution against CdnUrl. A base path ending "/a/" plus "b.png"
        /// gives "/a/b.png", but a base path ending "/a" gives "/b.png", so the trailing slash on
        /// CdnUrl matters. A relativeUrl starting with "/" replaces the whole base path.
        /// </summary>
        public static Uri ResolveCdnUri(string relativeUrl) => new Uri(new Uri(CdnUrl), relativeUrl);
        
        public static string SnowplowEndpoint => ConfigParser.GetValue("SnowplowEndpoint");

        #region Internal log objects (for logging concrete topics)

        /// <summary>
        /// Logging switches grouped by topic. They read the same shared parser as the outer class
        /// and have no debug-build gate.
        /// </summary>
        public static class DebugLog
        {
            public static bool DebugSafeAsyncCallHandling =>
                ConfigParser.GetBoolValue("DebugSafeAsyncCallHandling");

            public static bool DebugContentProviders => ConfigParser.GetBoolValue("DebugContentProviders");
            public static bool DebugHttp => ConfigParser.GetBoolValue("DebugHttp");
            public static bool DebugVideoMonitoring => ConfigParser.GetBoolValue("DebugVideoMonitoring");
            public static bool DebugBff => ConfigParser.GetBoolValue("DebugBff");
            public static bool DebugFriends => ConfigParser.GetBoolValue("DebugFriends");
            public static bool DebugAppStartConfiguration => ConfigParser.GetBoolValue("DebugAppStartConfiguration");
            public static bool DebugRouteVideoManager => ConfigParser.GetBoolValue("DebugRouteVideoManager");
            public static bool DebugRouteSegments => ConfigParser.GetBoolValue("DebugRouteSegments");
            public static bool DebugSplits => ConfigParser.GetBoolValue("DebugSplits");
            public static bool DebugVideoPlayers => ConfigParser.GetBoolValue("DebugVideoPlayers");
            public static bool DebugARManager => ConfigParser.GetBoolValue("DebugARManager");
            public static bool DebugWebRequestManagerOperations => ConfigParser.GetBoolValue("DebugWebRequestManagerOperations");

            public static bool DebugLiveSegments => ConfigParser.GetBoolValue("DebugLiveSegments");
        }

        #endregion

        /// <summary>
        /// Hands every source to the parser in a fixed order: the built-in Release text, the
        /// ReleasePlatform text, the bundled resource, the Debug and DebugPlatform sections, then
        /// the application-data ini and, except on Android, the streaming-assets ini. Logging and
        /// ConfigureDependencies come last because they read properties that only hold loaded
        /// values once parsing is done.
        /// </summary>
        public static void Load()
        {
            // Built-in values, tagged with the Release section.
            ConfigParser.ParseString(@"
ClientId = YOUR_CLIENT_ID
ClientSecret = YOUR_CLIENT_SECRET
EmailCheckApiKey = YOUR_EMAIL_CHECK_API_KEY
DataDir = data
SydenorApiUrl = https://api.trainer-app.example
NetworkCheckUrl = https://api.network-check.example
ApiGatewayUrl = https://gateway.trainer-app.example
BffApiUrl = https://ar-app-gateway.trainer-app.example
SydenorComUrl = https://trainer-app.example
RidersPortalUrl = https://riders.trainer-app.example
AccountPortalUrl = https://account.trainer-app.example
CdnUrl = https://cdn.trainer-app.example
ImagesServiceUrl = https://images.trainer-app.example
ImagesServiceSecretKey = YOUR_IMAGES_SERVICE_SECRET_KEY
CheckSubscription = true
SetSourcesTogether = true
GaUrl = https://www.google-analytics.com/mp/collect?measurement_id=YOUR_MEASUREMENT_ID&api_secret=YOUR_API_SECRET
AppControlCompAppHubUrl = https://appcontrol.trainer-app.example/ar
NrtcMainHubUrl = https://nrtc.trainer-app.example/main
SnowplowEndpoint = tracker-prod1.collector.snplow.net
DiagnosticsLevel = 0,
DatadogApiKey = YOUR_DATADOG_API_KEY
MinFlyByTimeInSeconds = 300
", ConfigParserSection.Release);

            // Platform section, holding the updater installer file name.
            ConfigParser.ParseString(@"
UpdaterInstallerFileName = Sydenor_Installer.exe
", ConfigParserSection.ReleasePlatform); 
            ConfigParser.ParseResourceFile(SydenorIniResourcesFileName, ConfigParserSection.ReleaseResource); 
            ConfigParser.ParseString(null, ConfigParserSection.Debug);
            ConfigParser.ParseString("", ConfigParserSection.DebugPlatform);
            // The ini files are parsed without a section argument, unlike the strings and the
            // resource above.
            ConfigParser.ParseFile(FileName);
            if (!Platform.IsAndroid)
            {
                ConfigParser.ParseFile(FileNameStreaming);
            }

            // Logged only after parsing, since DataDir and LargeDataDir are read from the parser.
            Log.Info("Config loaded Data dir: {DataDir}, Large Data dir: {LargeDataDir}", DataDir, LargeDataDir);
            AnalyticsLog.Info("Config loaded, version:{Version}, debugEnabled: {IsDebugEnabled}", Version,
                AnalyticsLog.IsDebugEnabled);
            // Must follow parsing so the flags copied into the other libraries are the loaded
            // values.
            ConfigureDependencies();
        }

        /// <summary>
        /// Parses the test text into the Tests section after a full Load. ConfigureDependencies is
        /// not run again, so the two copied flags keep the values they had after Load.
        /// </summary>
        internal static void LoadForTests(string str)
        {
            Load(); // do not replace by ConfigParser.ParseString because Load is correcting some config values finnaly
            ConfigParser.ParseString(str, ConfigParserSection.Tests);
        }

        /// <summary>
        /// Copies two flags into static settings of other libraries as a one-time snapshot. Later
        /// changes in the parser don't reach those libraries until this method runs again.
        /// </summary>
        private static void ConfigureDependencies()
        {
            MPCommon.Config.Debug = DebugMpCommon;
            global::PeldaRia.Configurations.Config.DebugVideoPlayers = AppConfig.DebugLog.DebugVideoPlayers;
        }

        /// <summary>
        /// Empties the shared parser; properties read afterwards see no loaded values until Load
        /// runs again.
        /// </summary>
        internal static void Clear()
        {
            ConfigParser.Clear();
        }

        /// <summary>
        /// Read straight from the parser like the other switches, with no debug-build gate.
        /// </summary>
        public static bool LiveSegmentsFake => ConfigParser.GetBoolValue("LiveSegmentsFake");
    }
}
