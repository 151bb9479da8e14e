/*
 * Addresses the workout route selection screen for one workout, keeping the id as a property and
 * under the "workout-id" parameter key.
 */
namespace Sydenor.Backend.ContentProvider
{
    public class WorkoutSelectRouteScreenAddress : BaseScreenAddress
    {
        public int WorkoutId { get; }
        
        public const string WorkoutIdParamName = "workout-id";

        public WorkoutSelectRouteScreenAddress(int workoutId) : base(ScreenType.WorkoutSelectRouteScreen, AddressParameters.Builder()
            .Add(WorkoutIdParamName, workoutId)
            .Build())
        {
            WorkoutId = workoutId;
        }
    }
}
