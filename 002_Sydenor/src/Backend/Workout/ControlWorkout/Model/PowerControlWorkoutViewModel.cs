/*
 * Tile view model for the power-control workout detail holding the user's FTP and route id. Its
 * analytics data is built once in the constructor from a fixed tile name and the route id string,
 * so a default route id reports "0".
 */
using Sydenor.Backend.AnalyticsNew.Common;
using static Sydenor.Backend.ContentProvider.AddressRegistry;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Workout.ControlWorkout.Model
{
    public sealed class PowerControlWorkoutViewModel : BaseTileViewModel
    {
        public int RouteId { get; }
        public int UserFtp { get; }

        public PowerControlWorkoutViewModel(int userFtp = default, int routeId = default) : base(string.Empty, null)
        {
            UserFtp = userFtp;
            RouteId = routeId;
            
            Analytics = new TileAddressableAnalyticsData("power-control-workout-detail", RouteId.ToString());
        }

        public override IAddressableViewAnalyticsData Analytics { get; }
    }
}
