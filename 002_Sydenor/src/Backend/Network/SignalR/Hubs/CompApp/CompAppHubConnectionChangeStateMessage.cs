/*
 * Carries a SignalR connection state to messenger subscribers, with error text that stays empty
 * when the single-argument constructor is used.
 */
namespace Sydenor.Backend.Network.SignalR.Hubs.CompApp
{
  public class CompAppHubConnectionChangeStateMessage
  {
    public SignalRStateType SignalRState { get; }
    public string Message { get; } = string.Empty;

    public CompAppHubConnectionChangeStateMessage(SignalRStateType signalRState)
    {
      SignalRState = signalRState;
    }

    public CompAppHubConnectionChangeStateMessage(SignalRStateType signalRState, string message)
    {
      SignalRState = signalRState;
      Message = message;
    }
  }
}
