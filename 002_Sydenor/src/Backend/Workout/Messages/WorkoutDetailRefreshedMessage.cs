/*
 * Immutable message that carries only the integer id of one workout, set once at construction.
 */
namespace Sydenor.Backend.Workout.Messages
{
    public class WorkoutDetailRefreshedMessage
    {
        public int WorkoutId { get; }

        public WorkoutDetailRefreshedMessage(int workoutId)
        {
            WorkoutId = workoutId;
        }
    }
}
