namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// Which part of a session an activity records: the ride itself, or its warm-up or cool-down.
    /// </summary>
    public enum ActivityPhase
    {
        Normal,
        Warmup,
        Cooldown
    }
}
