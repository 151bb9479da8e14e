/*
 * Holds the device name, version and integer protocol number of a companion handshake.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models
{
    public class CompAppHandshakeData
    {
        public string DeviceName { get; set; }
        public string Version { get; set; }
        public int Protocol { get; set; }
    }
}
