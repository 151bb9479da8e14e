/*
 * Address of the workout settings screen, identified by a workout id and a route id, both of which
 * are also stored as address parameters.
 */
namespace Sydenor.Backend.ContentProvider
{
    public class WorkoutSettingsScreenAddress : BaseScreenAddress
    {
        public const string WorkoutIdParamName = "workout-id";
        public const string RouteIdParamName   = "route-id";

        public int  WorkoutId        { get; }
        public int  RouteId          { get; }
        public bool RouteCanBeChanged { get; }

        /// <summary>
        /// RouteCanBeChanged is kept only as a property and never as a parameter, so two addresses
        /// that differ only in that flag carry identical parameters.
        /// </summary>
        public WorkoutSettingsScreenAddress(int workoutId, int routeId, bool routeCanBeChanged) : base(
            ScreenType.WorkoutSettingsScreen, AddressParameters.Builder()
                                                                .Add(WorkoutIdParamName, workoutId)
                                                                .Add(RouteIdParamName, routeId)
                                                                .Build())
        {
            WorkoutId = workoutId;
            RouteId = routeId;
            RouteCanBeChanged = routeCanBeChanged;
        }
    }
}
