/*
 * Map type setting; Satellite is zero, so it is the default value.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum MapType
    {
        Satellite,
        Outdoor,
        Street
    }
}
