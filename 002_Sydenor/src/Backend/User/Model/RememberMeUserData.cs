namespace Sydenor.Backend.User.Model
{
    /// <summary>
    /// A user offered on the login screen; the token itself stays in the user's settings.
    /// </summary>
    public class RememberMeUserData
    {
        public string FirebaseUid { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        public bool AccountSet { get; set; }
        public string AvatarUrl { get; set; }
        public string JerseyColor { get; set; }
    }
}
