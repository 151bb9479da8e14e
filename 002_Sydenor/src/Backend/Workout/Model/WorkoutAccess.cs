/*
 * Visibility of a workout, either private or public.
 */
namespace Sydenor.Backend.Workout.Model
{
    public enum WorkoutAccess
    {
        Private,
        Public
    }
}
