/*
 * Stores an encrypted remember-me token in, and reads it back from, the settings that UserDao
 * keeps for each Firebase user id. Saving is a read-modify-write of the whole settings object.
 */
using NLog;

using PeldaRia.Logging;

namespace Sydenor.Backend.User.Settings
{
    internal static class UserSettingsDataHelper
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public static void SaveRememberMeData(UserDao dao, string firebaseUid, string encryptedToken)
        {
            var settings = dao.LoadSettings(firebaseUid);
            // If no settings exist for this uid, a warning is logged and the token is not saved
            // anywhere.
            if (settings == null)
            {
                Log.Warn("{Name} settings is null, should not happen", nameof(SaveRememberMeData));
                return;
            }

            settings.RememberMe = encryptedToken;
            dao.SaveSettings(settings);
        }

        public static string LoadRememberMe(UserDao dao, string firebaseUid)
        {
            // Returns null both when no settings exist and when no token was stored.
            return dao.LoadSettings(firebaseUid)?.RememberMe;
        }
    }
}
