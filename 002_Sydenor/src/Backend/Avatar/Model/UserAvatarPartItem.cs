namespace Sydenor.Backend.Avatar.Model
{
    /// <summary>
    /// A part of the user's current avatar setup, with its catalog title and whether the user may
    /// not change it.
    /// </summary>
    public class UserAvatarPartItem : AvatarPart
    {
        public string Title { get; set; }
        public bool Locked { get; set; }
    }
}
