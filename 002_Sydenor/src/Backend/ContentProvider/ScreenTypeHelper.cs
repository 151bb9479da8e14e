/*
 * Flags the seven screen types listed in the switch as legacy screens; every other value maps to
 * false.
 */
namespace Sydenor.Backend.ContentProvider
{
    public static class ScreenTypeHelper
    {
        public static bool IsLegacyScreen(this ScreenType thiz) => thiz switch
        {
            ScreenType.UserProfile => true,
            ScreenType.Login => true,
            ScreenType.PairedDevices => true,
            ScreenType.Career => true,
            ScreenType.Garage => true,
            ScreenType.Achievements => true,
            ScreenType.AvatarPresets => true,
            _ => false
        };
    }
}
