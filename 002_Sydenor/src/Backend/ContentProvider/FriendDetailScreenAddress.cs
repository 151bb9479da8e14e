/*
 * Address of a friend's detail screen, carrying the friend's uid both as the parameter named by
 * FriendIdParamName and as a typed property.
 */
namespace Sydenor.Backend.ContentProvider
{
    public class FriendDetailScreenAddress : BaseScreenAddress
    {
        public const string FriendIdParamName = "friend-id";
        public string FriendFirebaseUid { get; }

        public FriendDetailScreenAddress(string friendFirebaseUid) : base(ScreenType.FriendDetailScreen, AddressParameters.Builder().Add(FriendIdParamName, friendFirebaseUid).Build())
        {
            FriendFirebaseUid = friendFirebaseUid;
        }
    }
}
