/*
 * Root of the user data store payload, holding the remote user settings.
 */
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.DataStore.Model
{
    public class DataStoreData
    {
        public UserSettingsDataRemote UserSettings { get; set; }
    }
}
