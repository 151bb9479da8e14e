/*
 * Keeps one fallback settings object and a DAO over storage, and handles every read and write of
 * app settings. Init can replace the fallback and writes it to storage when nothing is stored yet.
 * SaveIf loads the stored copy or the fallback, lets the caller edit it, and only when the caller
 * returns true saves it and publishes the change on the UI thread. Save is the unconditional form
 * of SaveIf. Load catches exceptions and returns the fallback for a missing entry or a failure,
 * while Init and SaveIf let storage exceptions propagate.
 */
using System;
using Caliburn.Micro;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Storage;
using PeldaRia.Logging;

namespace Sydenor.Backend.Settings
{
    [UsedImplicitly]
    public class AppSettingsManager : IAppSettingsManager, IDataEditable<AppSettingsData>
    {
        static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IEventAggregator messenger;
        private readonly AppSettingsDao dao;
        
        /// <summary>
        /// Replaced by Init when Init is given settings; Load returns this same instance when
        /// storage has nothing or fails.
        /// </summary>
        private AppSettingsData fallbackSettings;

        public AppSettingsManager(IEventAggregator messenger)
        {
            this.messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            dao = new AppSettingsDao();
            fallbackSettings = new AppSettingsData();
        }

        /// <summary>
        /// Init settings with default values, if given, and then saves to storage
        /// </summary>
        public void Init(AppSettingsData initialSettings = null)
        {
            if (initialSettings != null)
            {
                fallbackSettings = initialSettings;
            }
            
            //Save initial settings into empty dao
            var appSettingsData = dao.Load();
            if (appSettingsData == null)
            {
                dao.Save(fallbackSettings);
            }
        }

        public void Save(Action<AppSettingsData> dataActions)
        {
            SaveIf(s =>
            {
                dataActions.Invoke(s);
                return true;
            });
        }

        public void SaveIf(Func<AppSettingsData, bool> dataActionsFunc)
        {
            // When storage is empty, the fallback object itself is edited. Even a false return
            // leaves the caller's changes on the shared fallback that Load later returns.
            var appSettingsData = dao.Load() ?? fallbackSettings;
            if (dataActionsFunc.Invoke(appSettingsData))
            {
                dao.Save(appSettingsData);
                // Publishes the same instance that was just saved.
                messenger.PublishOnUIThread(new AppSettingsChangedMessage(appSettingsData));
            }
        }

        public AppSettingsData Load()
        {
            try
            {
                var appSettingsData = dao.Load();
                if (appSettingsData == null)
                {
                    Log.Info("App setting can not be loaded, returns fallback (default) settings");
                    // Returns the shared fallback instance, not a copy; any change a caller makes
                    // to it shows up in later fallback results.
                    return fallbackSettings;
                }

                return appSettingsData;
            }
            catch (Exception e)
            {
                Log.Warn(e,
                    "Cannot load app settings data, cause: unhandled exception occured. Returns fallback (default) settings.");
                return fallbackSettings;
            }
        }
    }
}
