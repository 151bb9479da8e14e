/*
 * Tile view model for the slope-control workout detail holding only a route id. Analytics is fixed
 * at construction from a constant tile name and the route id, "0" when left at default.
 */
using Sydenor.Backend.AnalyticsNew.Common;
using static Sydenor.Backend.ContentProvider.AddressRegistry;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Workout.ControlWorkout.Model
{
    public sealed class SlopeControlWorkoutViewModel : BaseTileViewModel
    {
        public int RouteId { get; }

        public SlopeControlWorkoutViewModel(int routeId = default) : base(string.Empty, null)
        {
            RouteId = routeId;
            
            Analytics = new TileAddressableAnalyticsData("slope-control-workout-detail", RouteId.ToString());
        }

        public override IAddressableViewAnalyticsData Analytics { get; }
    }
}
