namespace Sydenor.Backend.Multiplayer.Message
{
    /// <summary>
    /// A rider was banned by the anti-cheat; IsMainRider tells whether it is the user himself.
    /// </summary>
    public class UserBannedMessage
    {
        public string FirebaseUid { get; }
        public bool IsMainRider { get; }

        public UserBannedMessage(string firebaseUid, bool isMainRider)
        {
            FirebaseUid = firebaseUid;
            IsMainRider = isMainRider;
        }
    }
}
