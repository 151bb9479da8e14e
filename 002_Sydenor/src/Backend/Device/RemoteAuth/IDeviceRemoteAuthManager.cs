namespace Sydenor.Backend.Device.RemoteAuth
{
    /// <summary>
    /// The per-user service that answers device auth challenges; it works through its message
    /// handler, so callers only register it.
    /// </summary>
    public interface IDeviceRemoteAuthManager
    {
    }
}
