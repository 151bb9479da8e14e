namespace Sydenor.Backend.Multiplayer.Message
{
    /// <summary>
    /// A rider of the multiplayer session was banned; IsMainRider tells it is the user.
    /// </summary>
    public class UserBannedMessage
    {
        public UserBannedMessage(string firebaseUid, string userName, bool isMainRider)
        {
            FirebaseUid = firebaseUid;
            UserName = userName;
            IsMainRider = isMainRider;
        }

        public string FirebaseUid { get; }
        public string UserName { get; }
        public bool IsMainRider { get; }
    }
}
