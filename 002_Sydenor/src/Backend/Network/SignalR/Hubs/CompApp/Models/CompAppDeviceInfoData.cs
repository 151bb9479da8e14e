/*
 * Holds the name and version that a companion device reports about itself.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models
{
    public class CompAppDeviceInfoData
    {
        public string DeviceName { get; set; }
        public string Version { get; set; }
    }
}
