/*
 * Returns a device identifier synchronously as a string.
 */
namespace Sydenor.Backend.PlatformSpecific
{
    public interface IDeviceIdProvider
    {
        string GetDeviceId();
    }
}
