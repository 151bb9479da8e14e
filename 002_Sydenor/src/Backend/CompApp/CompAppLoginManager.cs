/*
 * Tracks whether the CompApp has been connected. A true result is cached in memory; otherwise the
 * flag is read from the user's remote settings.
 */
using System;
using PeldaRia.Logging;
using Sydenor.Backend.User;

namespace Sydenor.Backend.CompApp
{
    public class CompAppLoginManager
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        
        private readonly IUserSettingsManager userSettingsManager;
        private bool compAppConnected;
        
        public CompAppLoginManager(IUserSettingsManager userSettingsManager)
        {
            this.userSettingsManager = userSettingsManager;
        }
        
        public void SetCompAppContected()
        {
            compAppConnected = true;
            // The predicate changes the user only while the flag is still false, also setting the
            // compapp-connected one-time flag, and returns true only in that case, so an already
            // connected user is left unchanged.
            userSettingsManager.SaveRemoteSettingsIf(user =>
            {
                if (!user.CompAppConnected)
                {
                    user.CompAppConnected = true;
                    user.OneTimeFlags["compapp-connected"] = true;
                    return true;
                }
                return false;
            });
        }
        
        public bool IsCompAppConnected()
        {
            if (compAppConnected)
            {
                return true;
            }
            
            // A false result is not final: each call re-reads remote settings until they report
            // true, and a failed read is logged and returns false without caching.
            try
            {
                var userSettingsDataRemote = userSettingsManager.GetRemoteSettings();
                compAppConnected = userSettingsDataRemote.CompAppConnected;
                return compAppConnected;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Cannot check ComApp connection status, cause: {Cause}", ex.Message);
                return false;
            }
        }
    }
}
