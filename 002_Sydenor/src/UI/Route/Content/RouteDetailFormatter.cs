/*
 * Wraps a route detail and exposes its overview's climb and distance as display formatters for the
 * route UI.
 */
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Route.Content
{
    public class RouteDetailFormatter
    {
        private readonly RouteDetail data;

        public RouteDetailFormatter(RouteDetail data)
        {
            this.data = data;
        }

        /// <summary>
        /// This is built anew on each read, so it reflects the overview at that moment.
        /// </summary>
        public ApiBaseFormatter UpClimb => new Climb(data.RouteOverview.AscendedMeters);

        public ApiBaseFormatter Length => new Distance(data.RouteOverview.DistanceMeters);
    }
}
