namespace Sydenor.Backend.Network.SignalR.AppState.Models.Dialog
{
    /// <summary>
    /// The data of a dialog shown in a training session; the companion app gets it as JSON.
    /// </summary>
    public interface IDialogData
    {
    }
}
