/*
 * Carries the workout id and route id that SelectRouteForWorkoutProcessor passes to the workout
 * manager to set that workout's route.
 */
using Sydenor.Backend.Sys.AppCommand;

namespace Sydenor.UI.Workout.Command
{
    public class SelectRouteForWorkoutCommand : IAppCommand
    {
        public int RouteId { get; }
        public string WorkoutId { get; }

        public SelectRouteForWorkoutCommand(string workoutId, int routeId)
        {
            WorkoutId = workoutId;
            RouteId = routeId;
        }
    }
}
