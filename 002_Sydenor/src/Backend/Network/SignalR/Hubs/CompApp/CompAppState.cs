/*
 * CompApp connection states; Unknown is zero and therefore the default.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
    public enum CompAppState
    {
        Unknown,
        Connected,
        Disconnected
    }
}
