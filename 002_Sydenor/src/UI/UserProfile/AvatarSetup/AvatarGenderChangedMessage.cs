namespace Sydenor.UI.UserProfile.AvatarSetup
{
    /// <summary>
    /// Message with no payload; its type alone is the signal.
    /// </summary>
    public class AvatarGenderChangedMessage
    {
    }
}
