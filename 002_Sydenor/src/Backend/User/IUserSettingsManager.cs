/*
 * Contract for reading and saving user settings in two separate stores, remote and local; each
 * save takes a callback that edits the settings object.
 */
using System;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.User
{
    public interface IUserSettingsManager
    {


        UserSettingsDataRemote GetRemoteSettings();
        UserSettingsDataLocal GetLocalSettings();

        void SaveRemoteSettings(Action<UserSettingsDataRemote> dataActions);
        /// <summary>
        /// Unlike SaveRemoteSettings, the callback here returns a bool.
        /// </summary>
        void SaveRemoteSettingsIf(Func<UserSettingsDataRemote,bool> dataActionsFunc);
        void SaveLocalSettings(Action<UserSettingsDataLocal> dataActions);
        void SaveLocalSettingsIf(Func<UserSettingsDataLocal,bool> dataActionsFunc);

    }
}
