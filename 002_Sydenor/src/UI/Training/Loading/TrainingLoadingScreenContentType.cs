namespace Sydenor.UI.Training.Loading
{
    /// <summary>
    /// Kind of ride being loaded; picks the loading screen's pictures and texts.
    /// </summary>
    public enum TrainingLoadingScreenContentType
    {
        JustRide,
        Workout,
        Event,
        TimeTrial,
        Spectate,
        Tutorial
    }
}
