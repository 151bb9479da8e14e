/*
 * Workout phase kinds, numbered like IntervalType, with None at 0 and Unknown at 99.
 */
namespace Sydenor.Backend.Workout.Model
{
    public enum PhaseType
    {
        None = 0,
        Training = 1,
        Warmup = 2,
        Cooldown = 3,
        Unknown = 99,
    }
}
