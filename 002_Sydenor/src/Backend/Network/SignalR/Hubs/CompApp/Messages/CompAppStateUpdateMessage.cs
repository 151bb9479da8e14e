/*
 * Wraps an app state string in a message object without changing or checking it.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages
{
    public class CompAppStateUpdateMessage
    {
        public string AppState { get; }

        public CompAppStateUpdateMessage(string appState)
        {
            AppState = appState;
        }
    }
}
