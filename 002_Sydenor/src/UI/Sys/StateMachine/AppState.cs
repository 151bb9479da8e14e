namespace Sydenor.UI.Sys.StateMachine
{
    /// <summary>
    /// Application-wide activity state. InTraining is separate from Busy, so checks for one do not
    /// cover the other.
    /// </summary>
    public enum AppState
    {
        /// <summary>
        /// No state of its own: the top screen leaves the choice to the dialogs.
        /// </summary>
        Unspecified,
        Idle,
        Busy,
        InTraining
    }
}
