using Sydenor.Backend.User.Model;

namespace Sydenor.Backend.User
{
    /// <summary>
    /// The user changed the profile.
    /// </summary>
    public class UserDataChangedMessage
    {
        public IUserProfile Data { get; }

        public UserDataChangedMessage(IUserProfile data)
        {
            Data = data;
        }
    }

    /// <summary>
    /// The profile was loaded again from the server.
    /// </summary>
    public class UserRefreshedMessage
    {
        public IUserProfile User { get; }

        public UserRefreshedMessage(IUserProfile user)
        {
            User = user;
        }
    }

    /// <summary>
    /// The user's local data was cleared; the UI logs out.
    /// </summary>
    public class UserManagerDataClearedMessage
    {
    }
}
