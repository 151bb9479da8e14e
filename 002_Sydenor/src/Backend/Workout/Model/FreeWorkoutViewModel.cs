/*
 * Tile view model for a free workout, built from an optional FTP value and route id that both
 * default to 0. The constructor derives a content id from the route, sets the data type to the
 * free-workout detail kind, and builds analytics data keyed by that type and the route id.
 */
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Enums;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Workout.Model
{
    public sealed class FreeWorkoutViewModel : BaseTileViewModel
    {
        public const double FreeWorkoutCoinsPerMinute = 7;
        
        /// <summary>
        /// The cast truncates the double constant, so 7.0 becomes 7.
        /// </summary>
        public static int CoinsPerMinute => (int)FreeWorkoutCoinsPerMinute;
        public int RouteId { get; }
        public int UserFtp { get; }
        public FreeWorkoutViewModel(int userFtp = 0, int routeId = 0) : base(string.Empty, null)
        {
            UserFtp = userFtp;
            RouteId = routeId;
            // Route 12 gives "FreeWorkoutViewModel-12", and the default route gives
            // "FreeWorkoutViewModel-0".
            ContentId = $"{nameof(FreeWorkoutViewModel)}-{RouteId}";
            DataType = ContentDataType.FreeWorkoutDetail;
            Analytics = new TileAddressableAnalyticsData(DataType.ToString(), RouteId.ToString());
        }
        
        public override IAddressableViewAnalyticsData Analytics { get; }

        public string ContentId { get; }
        public ContentDataType DataType { get; }
    }
}
