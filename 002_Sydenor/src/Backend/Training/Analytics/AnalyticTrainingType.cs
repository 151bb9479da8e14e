/*
 * Explicit values zero to six; Workout is the zero default.
 */
namespace Sydenor.Backend.Training.Analytics
{
    public enum AnalyticTrainingType
    {
        Workout = 0,
        Training = 1,
        FreeRide = 2,
        Event = 3,
        PowerControlWorkout = 4,
        SlopeControlWorkout = 5,
        TimeTrial = 6,
    }
}
