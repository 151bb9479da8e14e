using System;
using Caliburn.Micro;
using Sydenor.Backend.DataStore;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.Settings;
using PeldaRia.Utils.Threading;

namespace Sydenor.Backend.User
{
    /// <summary>
    /// The user's settings: local ones in this device's storage, remote ones in the user's data
    /// store on the server. A save that changes something is stored and announced with
    /// UserSettingsLocalChangedMessage or UserSettingsRemoteChangedMessage.
    /// </summary>
    public class UserSettingsManager : IUserSettingsManager
    {
        private readonly IUserProfile user;
        private readonly UserDao dao;
        private readonly IDataStoreManager dataStoreManager;
        private readonly object localLock = new object();
        private UserSettingsDataLocal local;

        private IEventAggregator Messenger => IoC.Get<IEventAggregator>();

        public UserSettingsManager(IUserProfile user, UserDao dao, IDataStoreManager dataStoreManager)
        {
            this.user = user ?? throw new ArgumentNullException(nameof(user));
            this.dao = dao;
            this.dataStoreManager = dataStoreManager;
        }

        public UserSettingsDataLocal GetLocalSettings()
        {
            lock (localLock)
                return local ??= dao.LoadSettings(user.FirebaseUid) ?? new UserSettingsDataLocal { FirebaseUid = user.FirebaseUid };
        }

        /// <summary>
        /// The local settings are read from storage again at the next use.
        /// </summary>
        public void ClearCachedData()
        {
            lock (localLock)
                local = null;
        }

        public UserSettingsDataRemote GetRemoteSettings() => dataStoreManager.GetUserSettings();

        public void SaveLocalSettings(Action<UserSettingsDataLocal> dataActions) =>
            SaveLocalSettingsIf(s =>
            {
                dataActions(s);
                return true;
            });

        public void SaveLocalSettingsIf(Func<UserSettingsDataLocal, bool> dataActionsFunc)
        {
            UserSettingsDataLocal settings;
            lock (localLock)
            {
                settings = GetLocalSettings();
                if (!dataActionsFunc(settings))
                    return;
                dao.SaveSettings(settings);
            }
            Messenger?.PublishOnCurrentThread(new UserSettingsLocalChangedMessage(settings));
        }

        public void SaveRemoteSettings(Action<UserSettingsDataRemote> dataActions) =>
            SaveRemoteSettingsIf(s =>
            {
                dataActions(s);
                return true;
            });

        /// <summary>
        /// The whole changed settings go to the server; the cached store takes them at once.
        /// </summary>
        public void SaveRemoteSettingsIf(Func<UserSettingsDataRemote, bool> dataActionsFunc)
        {
            var settings = GetRemoteSettings();
            if (!dataActionsFunc(settings))
                return;
            dataStoreManager.UpdateDataStoreAsync(d => d.UserSettings = new UserSettingsDataRemote(settings)).AsyncCall();
            Messenger?.PublishOnCurrentThread(new UserSettingsRemoteChangedMessage(settings));
        }
    }
}
