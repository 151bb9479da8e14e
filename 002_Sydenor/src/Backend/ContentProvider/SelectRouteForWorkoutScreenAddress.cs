/*
 * Specializes the route search address with a "workout-id" parameter naming the workout a route is
 * chosen for.
 */
namespace Sydenor.Backend.ContentProvider
{
    public class SelectRouteForWorkoutScreenAddress : SearchRoutesScreenAddress
    {
        public static readonly SelectRouteForWorkoutScreenAddress Any = new SelectRouteForWorkoutScreenAddress();
        
        public const string WorkoutIdParamName = "workout-id";

        public int WorkoutId { get; }

        /// <summary>
        /// Called only to create Any; WorkoutId stays 0 and the parameters come from the base's
        /// parameterless constructor.
        /// </summary>
        private SelectRouteForWorkoutScreenAddress() { }
        
        public SelectRouteForWorkoutScreenAddress(int workoutId) : base(
            AddressParameters.Builder().Add(WorkoutIdParamName, workoutId).Build())
        {
            WorkoutId = workoutId;
        }
    }
}
