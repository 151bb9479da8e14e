namespace Sydenor.UI.Training.Dialog.RideNext
{
    /// <summary>Which ride-next dialog is shown after a ride.</summary>
    public enum RideNextDialogType
    {
        RideNextDialogJustRide
    }
}
