/*
 * Runs one-time migration work when the app version differs from the one last recorded.
 * CheckAppVersionChanged handles app-wide state stored through AppSettingsManager.
 * CheckAppVersionChangedForUser handles the active user's local settings and caches. Each compares
 * the current build version with its own stored last-run version, runs its cleanup and then saves
 * the current version. Per-user steps are gated on the previous version, so a user who skips
 * several releases runs every step between them in one pass, and configured fake versions in
 * AppConfig can override either side of the comparison.
 */
using System;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Logging;
using Sydenor.Backend.PlatformSpecific;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Object = System.Object;

namespace Sydenor.Backend.Updater
{
    public static class UpdateHelper
    {
        /// <summary>
        /// Used when no version was ever stored. It compares below every release threshold, so a
        /// fresh install runs every gated user step.
        /// </summary>
        private const string DefaultOldVersion = "0";
        private static readonly ILogger Log = SydenorLogger.GetLogger();
       
       /// <summary>
       /// Checks if app version has changed (within current opened app) and extracts necessary data.
       /// </summary>
       public static void CheckAppVersionChanged()
       {
           (string currentVersion, string lastRunVersion) = GetVersions(true);
           // Any difference counts as a change, including a downgrade.
           if (VersionComparer.Compare(currentVersion, lastRunVersion) != 0)
           {
               try
               {
                   // Failures are logged, but the new version is still saved below, so a failing
                   // step does not run again on the next start.
                   OnAppVersionChanged(currentVersion, lastRunVersion);
               }
               catch (Exception e)
               {
                   Log.Error(e, "Error updating version for app from {LastRunVersion} to {CurrentVersion}: {Message}",
                       lastRunVersion, currentVersion, e.Message);
               }

               IoC.Get<AppSettingsManager>().Save(s => { s.AppVersion = currentVersion; });
           }

           // Runs on every call, not only after a version change.
           TryRemoveJerseysCache();
       }

        /// <summary>
        /// Checks if app version has changed (within current opened app) and extracts necessary data.
        /// </summary>
        public static void CheckAppVersionChangedForUser()
        {
            var userSettings = IoC.Get<IUserSettingsManager>();
            var userManager = IoC.Get<IUserProfileManager>();
            (string currentVersion, string lastRunVersion) = GetVersions(false);
            if (VersionComparer.Compare(currentVersion, lastRunVersion) != 0)
            {
                try
                {   
                    // The gated cleanup steps rethrow, so the first failure skips the remaining
                    // steps, including settings sanitizing, yet the version is still saved below.
                    OnAppVersionChangedForUser(currentVersion, lastRunVersion);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error updating version for user {FirebaseUid} from {LastRunVersion} to {CurrentVersion}: {Message}",
                        userManager.GetUser().FirebaseUid, lastRunVersion, currentVersion, e.Message);
                }
                // The second save also sets the flag that asks for the app-updated screen for this
                // user.
                userSettings.SaveLocalSettings(s => { s.AppVersion = currentVersion; });
                userSettings.SaveLocalSettings(s => { s.ShowAppUpdatedScreen = true; });
            }
        }

        private static void OnAppVersionChanged(string newVersion, string oldVersion)
        {
            Log.Info("App version changed from {OldVersion} to {NewVersion}", oldVersion, newVersion);
            
            LogOnceExtension.ClearApp();
            
            TryRemoveVideoTempFile();
            TryRemoveLegacyUserFolders();
        }

        private static void OnAppVersionChangedForUser(string newVersion, string oldVersion)
        {
            Log.Info("App version changed for user from {OldVersion} to {NewVersion}", oldVersion, newVersion);
            
            LogOnceExtension.ClearUser();
            
            // Each threshold is compared against the previous version. An upgrade from 3.7.0 to
            // 4.5.0 skips the 3.6.0 step but runs the 3.8.0, 4.1.0 and 4.5.0 steps; the default 0
            // runs all of them.
            if (VersionComparer.Compare(oldVersion, "3.6.0") < 0)
            {
                TryForceCleanOldRouteCaches();
            }
            if (VersionComparer.Compare(oldVersion, "3.8.0") < 0)
            {
                TryCleanRouteDetailCache();
            }
            if (VersionComparer.Compare(oldVersion, "4.1.0") < 0)
            {
                TryCleanWeeklyGoalsCache();
                TryCleanUserStatisticsCache();
            }
            if (VersionComparer.Compare(oldVersion, "4.5.0") < 0)
            {
                TryCleanVirtualPartners();
            }

            // Runs after every version change, whatever the previous version was.
            TrySanitizeUserSettingsData();
        }

        /// <summary>
        /// Returns versions information about app.
        /// </summary>
        /// <param name="global">If true retrieves global app info, otherwise info about active user.</param>
        /// <returns>(current app version, last run app version).</returns>
        private static (string, string) GetVersions(bool global)
        {
            string currentVersion = GetCurrentVersion();
            string lastRunVersion = GetLastRunVersion(global);

            return (currentVersion, lastRunVersion);
        }

        /// <summary>
        /// A configured FakeLastRunVersion wins. Otherwise the stored value is read from app or
        /// user settings, and a missing value becomes 0.
        /// </summary>
        private static string GetLastRunVersion(bool global)
        {
            string lastRunVersion = AppConfig.FakeLastRunVersion;
            if (lastRunVersion == null)
            {
                lastRunVersion = global
                    ? IoC.Get<AppSettingsManager>().Load().AppVersion
                    : IoC.Get<IUserSettingsManager>().GetLocalSettings().AppVersion;
                if (lastRunVersion == null)
                {
                    lastRunVersion = DefaultOldVersion;
                }
            }

            return lastRunVersion;
        }

        private static string GetCurrentVersion()
        {
            // FakeCurrentVersion, when set, replaces the version-with-build reported by the
            // platform.
            return AppConfig.FakeCurrentVersion ?? IoC.Get<PlatformMethods>().GetApplicationVersionWithBuild();
        }
        
        private static void TrySanitizeUserSettingsData()
        {
            var userSettingsManager = IoC.Get<IUserSettingsManager>();
            UserSettingsDataRemote newUserSettingsRemote = userSettingsManager.GetRemoteSettings();

            try
            {
                bool save = false;

                // A RealityLevel outside the allowed set is reset to 1 and saved; valid settings
                // cause no write.
                if (!UserSettingsDataRemote.RealityLevels.Contains(newUserSettingsRemote.RealityLevel))
                {
                    newUserSettingsRemote.RealityLevel = 1;
                    save = true;
                    Log.Warn("Invalid {ParamName} value in UserSettingData, using default", "RealityLevel");
                }

                if (save)
                {
                    // Only the corrected field is written back.
                    userSettingsManager.SaveRemoteSettings(s =>
                    {
                        s.RealityLevel = newUserSettingsRemote.RealityLevel;
                    });
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "{Name} fails: {Message}", nameof(TrySanitizeUserSettingsData), e.Message);
            }
        }

        /// <summary>
        /// Clears the cache entries first and then deletes the whole jersey folder. Each part
        /// catches and logs its own failure, so this never throws.
        /// </summary>
        private static void TryRemoveJerseysCache()
        {
            try
            {
                string dir = Path.Combine(AppConfig.LargeDataDir, "jersey");
                TryClearJerseysCache();
                FileUtils.DeleteDirectory(dir);
            }
            catch (Exception e)
            {
                Log.Error(e, "{Name} fails: {Message}", nameof(TryRemoveJerseysCache), e.Message);
            }
        }

        private static void TryClearJerseysCache()
        {
            try
            {
                string dir = Path.Combine(AppConfig.LargeDataDir, "jersey");
                if (!Directory.Exists(dir))
                {
                    return;
                }

                // The cache object is created only to call ClearAll on the existing folder.
                var cache = new Http.FileUrlCache(dir, TimeSpan.FromDays(3), TimeSpan.FromDays(180));
                cache.ClearAll();
            }
            catch(Exception e)
            {
                Log.Error(e, "{Name} fails: {Message}", nameof(TryClearJerseysCache), e.Message);
            }
        } 

        /// <summary>
        /// Failures here are logged as warnings and not rethrown, unlike the per-user steps.
        /// </summary>
        private static void TryRemoveVideoTempFile()
        {
            try
            {
                IoC.Get<RouteVideoManager>().RemoveAllTempFiles();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Update method: {Name} fails: {Message}", nameof(TryRemoveVideoTempFile), e.Message);
            }
        }

        private static void TryRemoveLegacyUserFolders()
        {
            try
            {
                IoC.Get<UserDao>().RemoveAllLegacyUserFolders();
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to remove legacy user folders");
            }
        }

        /// <summary>
        /// Rethrows after logging, which ends OnAppVersionChangedForUser and lets the outer handler
        /// log the failure again with the version pair.
        /// </summary>
        private static void TryForceCleanOldRouteCaches()
        {
            try
            {
                var userProfileManager = IoC.Get<IUserProfileManager>();
                var legacyUserId = userProfileManager.GetUser().LegacyUserId;
                
                // Deletes the app-wide tag and geometry caches plus the route detail cache inside
                // the LegacyUserId folder.
                new[]
                {
                    Path.Combine(AppConfig.DataDir, "route_tags_cache"),
                    Path.Combine(AppConfig.DataDir, "route_geometry_cache"),
                    Path.Combine(AppConfig.DataDir, "users", legacyUserId.ToString(), "route_detail_cache")
                }.ForEach(dir => FileUtils.DeleteDirectory(dir));
            }
            catch (Exception e)
            {
                Log.Error(e, "{Name} fails: {Message}", nameof(TryForceCleanOldRouteCaches), e.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds its path from LegacyUserId, while the later steps build theirs from
        /// user.FirebaseUid.
        /// </summary>
        private static void TryCleanRouteDetailCache()
        {
            try
            {
                var userProfileManager = IoC.Get<IUserProfileManager>();
                var user = userProfileManager.GetUser();
                string dir = Path.Combine(
                    AppConfig.DataDir,
                    "users",
                    user.LegacyUserId.ToString(),
                    "routes",
                    "route_detail_cache");

                if (Directory.Exists(dir))
                {
                    FileUtils.DeleteDirectory(dir);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "{Name} fails: {Message}", nameof(TryCleanRouteDetailCache), e.Message);
                throw;
            }
        }

        private static void TryCleanVirtualPartners()
        {
            try
            {
                var userProfileManager = IoC.Get<IUserProfileManager>();
                var user = userProfileManager.GetUser();
                string dir = Path.Combine(
                    AppConfig.DataDir,
                    "users",
                    user.FirebaseUid,
                    "routes");

                if (!Directory.Exists(dir))
                {
                    return;
                }

                // Only top-level files whose names end in _vp.json, in any letter case, are
                // deleted; other route files and subfolders stay.
                var vpFiles = Directory.EnumerateFiles(dir, "*", SearchOption.TopDirectoryOnly);
                foreach (var filePath in vpFiles)
                {
                    var fileName = Path.GetFileName(filePath);
                    if (fileName != null && fileName.EndsWith("_vp.json", StringComparison.OrdinalIgnoreCase))
                    {
                        FileUtils.DeleteFile(filePath);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "{Name} fails: {Message}", nameof(TryCleanVirtualPartners), e.Message);
                throw;
            }
        }

        /// <summary>
        /// Removes the user's weekly goals cache folder when it exists, and rethrows any failure.
        /// </summary>
        private static void TryCleanWeeklyGoalsCache()
        {
            try
            {
                var userProfileManager = IoC.Get<IUserProfileManager>();
                var user = userProfileManager.GetUser();
                string dir = Path.Combine(AppConfig.DataDir, "users", user.FirebaseUid, "weekly_goals_cache");

                if (Directory.Exists(dir))
                {
                    FileUtils.DeleteDirectory(dir);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "{Name} fails: {Message}", nameof(TryCleanWeeklyGoalsCache), e.Message);
                throw;
            }
        }

        /// <summary>
        /// Removes the user's statistics cache folder when it exists, and rethrows any failure.
        /// </summary>
        private static void TryCleanUserStatisticsCache()
        {
            try
            {
                var userProfileManager = IoC.Get<IUserProfileManager>();
                var user = userProfileManager.GetUser();
                string dir = Path.Combine(AppConfig.DataDir, "users", user.FirebaseUid, "user_statistics_cache");

                if (Directory.Exists(dir))
                {
                    FileUtils.DeleteDirectory(dir);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "{Name} fails: {Message}", nameof(TryCleanUserStatisticsCache), e.Message);
                throw;
            }
        }
    }
}
