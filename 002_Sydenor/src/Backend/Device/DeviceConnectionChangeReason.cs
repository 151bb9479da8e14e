/*
 * Lists the reasons a device connection changed, including failure and cancellation.
 */
namespace Sydenor.Backend.Device
{
    public enum DeviceConnectionChangeReason
    {
        Connecting,
        Connected,
        Failed,
        Canceled
    }
}
