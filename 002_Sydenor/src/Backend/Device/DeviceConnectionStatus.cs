/*
 * Lists a device connection's status, keeping Released apart from Disconnected.
 */
namespace Sydenor.Backend.Device
{
    public enum DeviceConnectionStatus
    {
        Connecting,
        Connected,
        Disconnected,
        Released
    }
}
