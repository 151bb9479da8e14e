using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.User
{
    /// <summary>
    /// The users of this device: each one's local settings, the users offered on the login
    /// screen and the last one logged in. Settings carry the app version they were made with until UpdateHelper moves it on.
    /// </summary>
    public class UserDao : BaseDao
    {
        private const string UsersKey = "users";
        private const string RememberedUsersKey = "rememberedUsers";
        private const string LastLoggedUserKey = "lastLoggedUser";

        private readonly string version;

        public UserDao(string version, IStorageManager storage) : base(storage)
        {
            this.version = version;
        }

        public string LastLoggedUserFirebaseUid
        {
            get => storage.LoadJson<string>(LastLoggedUserKey);
            set
            {
                if (value == null)
                    storage.Delete(LastLoggedUserKey);
                else
                    storage.SaveJson(LastLoggedUserKey, value);
            }
        }

        public UserSettingsDataLocal LoadSettings(string firebaseUid)
        {
            var settings = storage.LoadJson<UserSettingsDataLocal>(StorageManager.CreateUserKey(firebaseUid, "settings"));
            return settings == null || settings.FirebaseUid != firebaseUid ? null : settings;
        }

        public void SaveSettings(UserSettingsDataLocal settings)
        {
            // Settings made now (a new user) get this version; saved ones keep theirs, which UpdateHelper compares to
            // tell a version change (what's new).
            settings.AppVersion ??= version;
            storage.SaveJson(StorageManager.CreateUserKey(settings.FirebaseUid, "settings"), settings);
        }

        public List<RememberMeUserData> LoadRememberedUsers() =>
            storage.LoadJson<List<RememberMeUserData>>(RememberedUsersKey) ?? new List<RememberMeUserData>();

        public void SaveRememberedUsers(List<RememberMeUserData> users) => storage.SaveJson(RememberedUsersKey, users);

        /// <summary>
        /// Older versions kept users under their numeric ids.
        /// </summary>
        public void RemoveAllLegacyUserFolders()
        {
            foreach (var key in storage.GetSubKeys(UsersKey).Where(k => k.All(char.IsDigit)).ToList())
                storage.DeleteAll(StorageManager.CreateKey(UsersKey, key));
        }

        public override void RemoveAll()
        {
            storage.DeleteAll(UsersKey);
            storage.Delete(RememberedUsersKey);
            storage.Delete(LastLoggedUserKey);
        }
    }
}
