namespace Sydenor.Backend.Device.Autoscan.Model
{
    /// <summary>
    /// Where the user started the automatic scan from.
    /// </summary>
    public enum AutoscanStartFromType
    {
        StartTraining,
        NewRide,
        Onboarding,
        Tutorial
    }
}
