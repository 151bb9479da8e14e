namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Models
{
    /// <summary>
    /// A message made from a server event and published to the app's messenger.
    /// </summary>
    public interface IServerEventMessage
    {
    }
}
