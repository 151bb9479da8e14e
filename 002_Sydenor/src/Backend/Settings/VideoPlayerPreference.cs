/*
 * None is the zero default before a player preference is chosen.
 */
namespace Sydenor.Backend.Settings
{
    public enum VideoPlayerPreference
    {
        None = 0,
        Compatibility = 1,
        HighQuality = 2
    }
}
