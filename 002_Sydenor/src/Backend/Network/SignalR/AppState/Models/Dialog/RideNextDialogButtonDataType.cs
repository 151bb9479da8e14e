/*
 * Button kinds for the ride-next dialog; unlike its neighbours it has no JSON converter attribute.
 */
namespace Sydenor.Backend.Network.SignalR.AppState.Models.Dialog
{
    public enum RideNextDialogButtonDataType
    {
        Again,
        Recommended,
        Normal
    }
}
