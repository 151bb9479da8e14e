/*
 * Workout interval kinds; Unknown is set apart at 99 instead of following the sequence.
 */
namespace Sydenor.Backend.Workout.Model
{
    public enum IntervalType
    {
        None = 0,
        Constant = 1,
        Ramp = 2,
        FreeRide = 3,
        Unknown = 99,
    }
}
