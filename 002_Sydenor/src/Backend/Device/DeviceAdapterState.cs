/*
 * Lists the states a device adapter can report, including after disposal.
 */
namespace Sydenor.Backend.Device
{
    public enum DeviceAdapterState
    {
        Unknown,
        Unavailable,
        NotReady,
        On,
        Disposed
    }
}
