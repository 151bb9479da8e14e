/*
 * Turns a route header view model into the display formatters a route header shows. Each property
 * builds a new formatter from the stored model on every read.
 */
using Sydenor.Backend.Route.Model;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Route.Content
{
    public class RouteHeaderFormatter
    {
        private readonly RouteHeaderViewModel data;

        public RouteHeaderFormatter(RouteHeaderViewModel data)
        {
            this.data = data;
        }

        public ApiBaseFormatter Length => new Distance(data.DistanceMeters);

        /// <summary>
        /// If the ascent has a fraction, the int cast truncates it toward zero, so 12.7 m shows as
        /// 12.
        /// </summary>
        public ApiBaseFormatter UpClimb => new Climb((int)data.AscendedMeters);

        public ApiBaseFormatter CountryCode => new CountryCode(data.CountryCodeIso, true);

        public ApiBaseFormatter Rating => new Rating((float)data.Rating, data.RatingsCount);

        /// <summary>
        /// The coins are hidden when the reward is zero or negative; for example, 0 coins gives
        /// ShouldShow false.
        /// </summary>
        public ApiBaseFormatter Coins => new Coins(data.CoinsForCompletion)
        {
            ShouldShow = data.CoinsForCompletion > 0
        };

        public ApiBaseFormatter PersonalRecord => new PersonalBest(data.PersonalRecordSeconds);

        public ApiBaseFormatter EstimatedTime => new EstimatedTime(data.EstimatedTimeSeconds);
    }
}
