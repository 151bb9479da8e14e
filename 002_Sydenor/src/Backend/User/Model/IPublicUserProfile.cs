/*
 * A reduced profile view that holds only the Firebase uid, the username and the profile image URL.
 */
namespace Sydenor.Backend.User.Model
{
    public interface IPublicUserProfile
    {
        string FirebaseUid { get; }
        string Username { get; }
        string ProfileImageUrl { get; }
    }
}
