/*
 * Camera distance presets, from first-person view out to Far.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum RiderCameraDistance
    {
        FirstPerson,
        Near,
        Middle,
        Far
    }
}
