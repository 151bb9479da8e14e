/*
 * Messages that carry the local or the remote settings object after a change. Each holds the very
 * instance it was built with.
 */
namespace Sydenor.Backend.User.Settings
{
    public class UserSettingsLocalChangedMessage
    {
        public UserSettingsDataLocal Data { get; }

        public UserSettingsLocalChangedMessage(UserSettingsDataLocal data)
        {
            Data = data;
        }
    }

    public class UserSettingsRemoteChangedMessage
    {
        public UserSettingsDataRemote Data { get; }

        public UserSettingsRemoteChangedMessage(UserSettingsDataRemote data)
        {
            Data = data;
        }
    }
}
