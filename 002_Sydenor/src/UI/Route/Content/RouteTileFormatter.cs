/*
 * Turns a route tile view model into display formatters for a route tile, building a new one on
 * every property read.
 */
using Sydenor.Backend.Route.Model;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Route.Content
{
    public class RouteTileFormatter
    {
        private readonly RouteTileViewModel data;

        public RouteTileFormatter(RouteTileViewModel data)
        {
            this.data = data;
        }

        public ApiBaseFormatter UpClimb => new Climb(data.AscendedMeters);

        public ApiBaseFormatter Length => new Distance(data.DistanceMeters);

        /// <summary>
        /// The coins are hidden when the reward is zero or negative.
        /// </summary>
        public ApiBaseFormatter Coins => new Coins(data.CoinsForCompletion)
        {
            ShouldShow = data.CoinsForCompletion > 0
        };

        /// <summary>
        /// This takes the seconds from EstimatedTime.TotalSeconds, not from a seconds field as the
        /// header formatter does.
        /// </summary>
        public ApiBaseFormatter EstimatedTime => new EstimatedTime(data.EstimatedTime.TotalSeconds);
    }
}
