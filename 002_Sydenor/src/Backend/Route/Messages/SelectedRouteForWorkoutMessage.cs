/*
 * Immutable message pairing a workout id with a route id, both set once in the constructor.
 */
namespace Sydenor.Backend.Route.Messages
{
    public class SelectedRouteForWorkoutMessage
    {
        public int WorkoutId { get; }
        public int RouteId { get; }
        
        public SelectedRouteForWorkoutMessage(int workoutId, int routeId)
        {
            WorkoutId = workoutId;
            RouteId = routeId;
        }
    }
    
}
