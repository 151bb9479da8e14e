/*
 * Tracks whether a newer app build exists and drives downloading and launching its installer. On
 * construction it restores the last saved VersionUpdateInfo and derives the required and available
 * flags from it. CheckForUpdateAsync fetches the version record for the current platform and
 * validates it. It then stores a fresh VersionUpdateInfo through the DAO, recomputes the flags and
 * publishes an update message on the UI thread. UpdateApp acts on InstallerDownloadStatus: it
 * first downloads the installer to a local file and, once the status is Downloaded, starts the
 * file and quits the app. UpdateInfo, the two flags and the download status are shared state that
 * these paths read and overwrite.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using PeldaRia.Logging;
using PeldaRia.UI.Util;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Updater.Api;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;
using UnityEngine;

namespace Sydenor.Backend.Updater
{
    /// <summary>
    /// The base receives null here, and CheckVersions publishes messages only when the inherited
    /// messenger is non-null.
    /// </summary>
    [UsedImplicitly]
    public class AppVersionManager : EventAggregatorSubscriber
    {
        /// <summary>
        /// The same list instance is returned by ExtractReleaseNotesByLang to every caller whenever
        /// no usable notes exist.
        /// </summary>
        public static readonly List<string> EmptyReleaseNotes = new List<string> { "No release notes available" };
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        /// <summary>
        /// Sets how long a stored check counts as fresh in IsUpdateInfoFreshForStartup. It is 30
        /// days, or zero when AlwaysRefreshFromApi is set; with zero, a stored timestamp is fresh
        /// only if it lies in the future.
        /// </summary>
        private static readonly TimeSpan VersionCheckValidity = AppConfig.AlwaysRefreshFromApi
            ? TimeSpan.Zero
            : TimeSpan.FromDays(30);
        
        /// <summary>
        /// These are the fallback installer locations that DefaultInstallUrl returns when the
        /// version record has no InstallUrl.
        /// </summary>
        private const string DefaultOsxInstallationUrl = "https://downloads.example/update/App_Installer.dmg";
        private const string DefaultWinInstallationUrl = "https://downloads.example/update/App_Installer.exe";

        private readonly VersionUpdateInfoDao versionUpdateInfoDao;

        /// <summary>
        /// Stays null when UpdaterInstallerFileName is empty. This one path is the download target,
        /// the file started by StartInstaller and the file deleted by TryRemoveInstaller.
        /// </summary>
        private readonly string installerFileLocalPath;
        private readonly IHttpRequestManager requestManager;

        private readonly ArApp.Bff.Client.IBffMiscClient bffMiscClient;
        /// <summary>
        /// Backs CheckInProgress, so the flag is read and written atomically across threads.
        /// </summary>
        private AtomicBool checkInProgressAtomic;

        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        /// <summary>
        /// Non-null only while DownloadInstaller runs; the two size properties read it and report 0
        /// at any other time.
        /// </summary>
        private DownloaderToFile installerDownloader;

        public VersionUpdateInfo UpdateInfo { get; private set; }
        public bool IsUpdateInfoDownloaded => UpdateInfo != null;
        public bool IsNewVersionAvailable { get; private set; }
        public bool IsRequiredUpdate { get; private set; }
        public long InstallerFullFileSize => installerDownloader?.ContentLength ?? 0;
        public long InstallerDownloadedSize => installerDownloader?.DownloadedBytes ?? 0;

        public InstallerFileDownloadStatus InstallerDownloadStatus { get; private set; }
        public bool CheckInProgress
        {
            get => checkInProgressAtomic.Value;
            private set => checkInProgressAtomic.Value = value;
        }

        /// <summary>
        /// Each null dependency is resolved from the IoC container, so callers may pass null for
        /// any of them.
        /// </summary>
        public AppVersionManager(IHttpRequestManager requestManager,
            ArApp.Bff.Client.IBffMiscClient bffMiscClient,
            ICurrentDateTimeProvider currentDateTimeProvider,
            VersionUpdateInfoDao versionUpdateInfoDao) : base(null)
        {
            this.requestManager = requestManager ?? IoC.Get<IHttpRequestManager>();
            this.bffMiscClient = bffMiscClient ?? IoC.Get<ArApp.Bff.Client.IBffMiscClient>();
            this.currentDateTimeProvider = currentDateTimeProvider ?? IoC.Get<ICurrentDateTimeProvider>();
            this.versionUpdateInfoDao = versionUpdateInfoDao ?? IoC.Get<VersionUpdateInfoDao>();

            if (!AppConfig.UpdaterInstallerFileName.IsNullOrEmpty())
            {
                installerFileLocalPath = System.IO.Path.Combine(AppConfig.DataDir,
                    AppConfig.UpdaterInstallerFileName);
            }

            // Restoring the previous check makes the flags and IsUpdateInfoFreshForStartup usable
            // before any network call.
            UpdateInfo = versionUpdateInfoDao?.Load();

            // CheckVersions can publish an update message here too, but only if the messenger is
            // already set.
            if (UpdateInfo != null)
            {
                (IsRequiredUpdate, IsNewVersionAvailable) = CheckVersions(UpdateInfo, AppConfig.Version);
            }
        }
        
        /// <summary>
        /// Asks the backend for the what's-new entries of the major.minor part of the app version,
        /// so 4.5.2 becomes 4.5. An empty answer or any failure yields an empty list instead of an
        /// exception.
        /// </summary>
        public async Task<List<WhatsNewEntry>> GetUpdateFeatureList()
        {
            string[] parts = AppConfig.Version.Split('.');
            try
            {
                // A version string without a dot throws IndexOutOfRangeException here, and the
                // catch below turns it into an empty list.
                string businessVersion = parts[0] + "." + parts[1];
                var res = await bffMiscClient.GetWhatsNewAsync(businessVersion);
                if (res.IsNullOrEmpty())
                {
                    Log.Warn("The what's new list has not yet been defined [version: {Version}]", businessVersion);
                    return new List<WhatsNewEntry>();
                }

                return res.ConvertAll(entry => new WhatsNewEntry(entry));
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "The what's new list fetch has failed [Err: {Error}]", ex.Message);
                return new List<WhatsNewEntry>();
            }
        }

        /// <summary>
        /// Immediately check for new update and notify listeners about current status.
        /// </summary>
        public void ForceCheckForUpdate()
        {
            // The bool result is not observed, and the call cannot be cancelled.
            CheckForUpdateAsync(CancellationToken.None).AsyncCall();
        }

        /// <summary>
        /// Check for new update and notify listeners about current status.
        /// </summary>
        public async Task<bool> CheckForUpdateAsync(CancellationToken token)
        {
            // Returns false when a check or installer download is already running, when the fetch
            // or validation fails, or on any exception. Returns true once a valid record was
            // stored, whether or not a newer version exists. The token is not consulted.
            try
            {
                // Stops a check from replacing UpdateInfo or deleting the installer file while a
                // download is using them.
                if (CheckInProgress || InstallerDownloadStatus == InstallerFileDownloadStatus.DownloadInProgress)
                {
                    return false;
                }

                CheckInProgress = true;
                Log.Info("Checking of possible update.");
                if (await CheckForUpdateInternal() == false)
                {
                    CheckInProgress = false;
                    return false;
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "The check of new update has failed.");
                CheckInProgress = false;
                return false;
            }
            finally
            {
                // The finally clears the flag on every exit path, including success.
                CheckInProgress = false;
            }

            return true;
        }

        /// <summary>
        /// Check if update info from last app start is still valid enough to not refresh.
        /// </summary>
        public bool IsUpdateInfoFreshForStartup()
        {
            // With no stored check nothing counts as fresh, so startup has to query.
            if (UpdateInfo == null)
            {
                return false;
            }
            
            // A check stamped at day 0 with 30-day validity stays fresh until just before day 30.
            DateTime updateCheckValidity = UpdateInfo.TimeStamp + VersionCheckValidity;
            DateTime now = currentDateTimeProvider.GetNow();
            return updateCheckValidity > now;
        }

        /// <summary>
        /// Call this method from UI to immediately perform install or download dependng on current state.
        /// </summary>
        public void UpdateApp()
        {
            // There is nothing to fetch or install unless the last check found a newer version.
            if (!IsNewVersionAvailable)
            {
                Log.Warn("Trying to download or install current APP version!");
                return;
            }

            switch (InstallerDownloadStatus)
            {
                // A failed download is retried from scratch by the same path as a first attempt.
                case InstallerFileDownloadStatus.None:
                case InstallerFileDownloadStatus.Failed:
                    DownloadInstaller();
                    break;
                case InstallerFileDownloadStatus.Downloaded:
                    StartInstaller();
                    break;
                case InstallerFileDownloadStatus.DownloadInProgress:
                    Log.Warn("Trying to update app when download in progress!");
                    break;
            }
        }

        private void StartInstaller()
        {
            // Repeats the status check, so the installer is started only when the file is fully
            // downloaded.
            if (InstallerDownloadStatus != InstallerFileDownloadStatus.Downloaded)
            {
                return;
            }
            
            // Process.Start opens the downloaded installer file; the running app then quits.
            System.Diagnostics.Process.Start(installerFileLocalPath);
            ApplicationUtils.Quit();
        }

        /// <summary>
        /// UpdateApp does not await this. The outcome is visible only through
        /// InstallerDownloadStatus and, while it runs, the size properties.
        /// </summary>
        private async void DownloadInstaller()
        {
            if (InstallerDownloadStatus == InstallerFileDownloadStatus.Downloaded ||
                InstallerDownloadStatus == InstallerFileDownloadStatus.DownloadInProgress)
            {
                return;
            }
            
            // For CDN installs this deletes any earlier file and resets the status to None, which
            // the next line immediately replaces.
            TryRemoveInstaller();
            InstallerDownloadStatus = InstallerFileDownloadStatus.DownloadInProgress;
            // The downloader gets a retry policy built from 5 and ExpDelayGenerator, plus a
            // 15-second request timeout.
            installerDownloader = new DownloaderToFile(UpdateInfo.Url, installerFileLocalPath)
            {
                RetryPolicy = new DownloaderRetryPolicy(5, DownloaderRetryPolicy.ExpDelayGenerator),
                RequestTimeout = TimeSpan.FromSeconds(15)
            };
            DownloaderResult result = await installerDownloader.DownloadAsync(QueueId.Main);
            // Cleared before the status changes, so the size properties drop back to 0 once the
            // download ends.
            installerDownloader = null;
            // NotModified is treated like Downloaded, so the file already at the local path is
            // used as the installer.
            if (result.Status == DownloaderResultStatus.Downloaded ||
                result.Status == DownloaderResultStatus.NotModified)
            {
                InstallerDownloadStatus = InstallerFileDownloadStatus.Downloaded;
            }
            else
            {
                InstallerDownloadStatus = InstallerFileDownloadStatus.Failed;
            }
        }

        private async Task<bool> CheckForUpdateInternal()
        {
            // Stored as CdnInstallation; TryRemoveInstaller deletes the installer file only for
            // such records.
            bool isCdnInstall = Platform.IsDesktop;
            var op = new AppVersionInfoApiGatewayOperation();
            CdnVersionInfoResult updateVersions;
            try
            {
                updateVersions = await op.SendAsync(requestManager, QueueId.ServiceRequests);
            }
            catch (Exception exception)
            {
                // Logs the inner exception when there is one, together with the outer message.
                // Returning false leaves the stored UpdateInfo unchanged.
                Log.Warn(exception.InnerException ?? exception,
                    "The fetch of app-versions.json has failed. [Err: {Error}]", exception.Message);
                return false;
            }

            // Platforms with no mapping yield null, which IsAppVersionInfoValid rejects.
            CdnVersionInfo appVersionInfo = ExtractVersionUpdateInfo(Platform.RuntimePlatform, updateVersions);
            if (!IsAppVersionInfoValid(AppConfig.Version, appVersionInfo))
            {
                return false;
            }

            // Release notes follow the current UI language with a fallback to the default
            // language. A missing InstallUrl falls back to the platform default, which is null
            // outside Mac and Windows.
            UpdateInfo = new VersionUpdateInfo
            {
                LatestVersion = appVersionInfo.LatestVersion,
                MinimalVersion = appVersionInfo.MinimalVersion,
                Description = ExtractReleaseNotesByLang(appVersionInfo.ReleaseNotes,
                    I18n.Instance.Lang, I18n.Instance.DefaultLang),
                Url = appVersionInfo.InstallUrl ?? DefaultInstallUrl(),
                CdnInstallation = isCdnInstall,
                TimeStamp = currentDateTimeProvider.GetNow()
            };
            
            // Saved before the flags are computed, so the next start restores this record and
            // measures freshness from its TimeStamp.
            versionUpdateInfoDao.Save(UpdateInfo);
            (IsRequiredUpdate, IsNewVersionAvailable) = CheckVersions(UpdateInfo, AppConfig.Version);

            // Any downloaded installer is kept while an update is pending.
            if (IsNewVersionAvailable || IsRequiredUpdate)
            {
                return true;
            }
            
            // When the app is up to date, the installer left by an earlier update is deleted for
            // CDN installs.
            TryRemoveInstaller();
            Log.Info("App is up to date version: {Version}", AppConfig.Version);
            
            return true;
        }

        private void TryRemoveInstaller()
        {
            // Only CDN installs own the local installer file, and the status is reset only when
            // that file is deleted.
            if (UpdateInfo != null && UpdateInfo.CdnInstallation)
            {
                FileUtils.DeleteFile(installerFileLocalPath);
                InstallerDownloadStatus = InstallerFileDownloadStatus.None;
            }
        }
        
        /// <summary>
        /// The minimal version is checked first, so a required update also reports available but
        /// publishes only UpdateRequiredMessage. With app 4.2.0: minimal 4.3.0 gives (true, true);
        /// minimal 4.0.0 with latest 4.5.0 gives (false, true); latest 4.2.0 gives (false, false).
        /// </summary>
        internal (bool required, bool available) CheckVersions(VersionUpdateInfo versionUpdateInfo, string appVersion)
        {
            if (IsNewer(versionUpdateInfo.MinimalVersion, appVersion))
            {
                messenger?.BeginPublishOnUIThread(new UpdateRequiredMessage(versionUpdateInfo));
                return (true, true);
            }

            if (IsNewer(versionUpdateInfo.LatestVersion, appVersion))
            {
                messenger?.BeginPublishOnUIThread(new UpdateAvailableMessage(versionUpdateInfo));
                return (false, true);
            }

            return (false, false);
        }

        /// <summary>
        /// Returns null on platforms other than Mac and Windows, which leaves UpdateInfo.Url null
        /// there.
        /// </summary>
        internal string DefaultInstallUrl()
        {
            if (Platform.IsMac)
            {
                return DefaultOsxInstallationUrl;
            }

            if (Platform.IsWindows)
            {
                return DefaultWinInstallationUrl;
            }

            return null;
        }

        /// <summary>
        /// Editor and player variants map to the same record, and any platform not listed gives
        /// null.
        /// </summary>
        internal CdnVersionInfo ExtractVersionUpdateInfo(RuntimePlatform platform, CdnVersionInfoResult cdnVersions)
        {
            CdnVersionInfo info;
            switch (platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    info = cdnVersions.IOs;
                    break;
                case RuntimePlatform.Android:
                    info = cdnVersions.Android;
                    break;
                case RuntimePlatform.tvOS:
                    info = cdnVersions.TvOs;
                    break;
                case RuntimePlatform.WindowsEditor:
                    info = cdnVersions.Windows;
                    break;
                case RuntimePlatform.WindowsPlayer:
                    info = cdnVersions.Windows;
                    break;
                case RuntimePlatform.OSXEditor:
                    info = cdnVersions.Osx;
                    break;
                case RuntimePlatform.OSXPlayer:
                    info = cdnVersions.Osx;
                    break;
                default:
                    info = null;
                    break;
            }

            return info;
        }

        /// <summary>
        /// Lookup order is the requested language, then the default language, then the shared
        /// EmptyReleaseNotes. Example: for lang de with only en notes and default en, the en list
        /// is returned; with neither present, an error is logged and EmptyReleaseNotes is returned.
        /// </summary>
        internal static List<string> ExtractReleaseNotesByLang(
            IReadOnlyDictionary<string, List<string>> allNotes,
            string lang,
            string defaultLang)
        {
            if (allNotes.IsNullOrEmpty())
            {
                Log.Error("Release notes not available in app-versions.json");
                return EmptyReleaseNotes;
            }

            List<string> notes = null;
            if (lang != null)
            {
                allNotes.TryGetValue(lang, out notes);
            }

            // An empty list for the requested language also falls through to the default language.
            if (notes.IsNullOrEmpty() && defaultLang != null)
            {
                allNotes.TryGetValue(defaultLang, out notes);
            }

            if (notes.IsNullOrEmpty())
            {
                Log.Error("Release notes not available for [{Lang}] neither for default language in app-version.json",
                    lang);
                return EmptyReleaseNotes;
            }

            return notes;
        }

        /// <summary>
        /// Check if the version information for the current platform is available and consistent
        /// and the current app version is not higher than the latest available version.
        /// </summary>
        /// <param name="currentAppVersion">Current app's version.</param>
        /// <param name="appVersionInfo">Information about the available app versions for the current platform.</param>
        /// <returns>True if the version information can be used for the update check.</returns>
        internal bool IsAppVersionInfoValid(string currentAppVersion, CdnVersionInfo appVersionInfo)
        {
            // The platform name is resolved up front and is used only in the log messages below.
            string platformName = EnumUtils<RuntimePlatform>.GetDescriptionFromEnumValue(Platform.RuntimePlatform);
            if (appVersionInfo == null)
            {
                Log.Error("Update version for platform {Platform} has not been found in app-versions.json",
                    platformName);
                return false;
            }

            if (currentAppVersion == null)
            {
                Log.Error("Update check not possible, current app version not provided");
                return false;
            }

            // Rejects records whose minimal version exceeds the latest, such as minimal 5.0 with
            // latest 4.9.
            if (IsNewer(appVersionInfo.MinimalVersion, appVersionInfo.LatestVersion))
            {
                Log.Error("Mismatch of minimal and latest version for platform {Platform} in app-versions.json",
                    platformName);
                return false;
            }

            // A running build newer than the published latest is not treated as updatable, and the
            // whole check reports failure.
            if (IsNewer(currentAppVersion, appVersionInfo.LatestVersion))
            {
                Log.Warn(
                    "The current version is higher then latest version for platform {Platform} in app-versions.json",
                    platformName);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The comparison is strictly greater, so equal versions are never newer.
        /// </summary>
        private static bool IsNewer(string first, string second)
        {
            return VersionComparer.Compare(first, second) > 0;
        }
    }
}
