/*
 * App state holding a settable AppStateType, either Ride or NoRide.
 */
namespace Sydenor.Backend.Network.SignalR.AppState.Models
{
    public interface IAppState
    {
        AppStateType State { get; set; }
    }
}
