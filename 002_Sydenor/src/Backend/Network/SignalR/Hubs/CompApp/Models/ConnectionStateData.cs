namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models
{
    /// <summary>
    /// The companion's own connection state, as the hub reports it.
    /// </summary>
    public class ConnectionStateData
    {
        public CompAppState Status { get; set; }
        public CompAppDeviceInfoData DeviceInfo { get; set; }
    }
}
