namespace Sydenor.Backend.Avatar.Model
{
    public static class UserAvatarSetupExtensions
    {
        public static bool IsNullOrEmpty(this UserAvatarSetup setup) => setup?.Parts == null || setup.Parts.Count == 0;
    }
}
