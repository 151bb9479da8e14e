/*
 * Carries a SignalR connection state that ServerEventHub publishes on each provider state event.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages
{
    public class ServerEventHubStateChangedMessage
    {
        public SignalRStateType State { get; set; }

        public ServerEventHubStateChangedMessage(SignalRStateType state)
        {
            State = state;
        }
    }
}
