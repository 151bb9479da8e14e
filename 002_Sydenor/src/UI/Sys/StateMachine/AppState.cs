namespace Sydenor.UI.Sys.StateMachine
{
    /// <summary>
    /// Application-wide activity state. InTraining is separate from Busy, so checks for one do not
    /// cover the other.
    /// </summary>
    public enum AppState
    {
        Idle,
        Busy,
        InTraining
    }
}
