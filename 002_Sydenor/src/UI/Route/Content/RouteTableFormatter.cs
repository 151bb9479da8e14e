/*
 * Turns a route table view model into display formatters for one table row. Each property builds a
 * new formatter from the stored model on every read.
 */
using Sydenor.Backend.Route.Model;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Route.Content
{
    public class RouteTableFormatter
    {
        private readonly RouteTableViewModel data;

        public RouteTableFormatter(RouteTableViewModel data)
        {
            this.data = data;
        }

        public ApiBaseFormatter UpClimb => new Climb((int)data.AscendedMeters);

        /// <summary>
        /// Average and max slope share the Slope formatter and differ only in their value and the
        /// key passed to SetLocalazyKey.
        /// </summary>
        public ApiBaseFormatter AvgSlope => new Slope(data.AvgPercent).SetLocalazyKey("RouteDetailTableAvgSlope");

        public ApiBaseFormatter MaxSlope => new Slope(data.MaxPercent).SetLocalazyKey("RouteDetailTableMaxSlope");

        public ApiBaseFormatter CountryCode => new CountryCode(data.CountryCodeIso, true);

        public ApiBaseFormatter Rating => new Rating((float)data.Rating, data.RatingsCount);

        /// <summary>
        /// Unlike the others, this one gets the whole view model rather than a single field.
        /// </summary>
        public ApiBaseFormatter VideoQuality => new VideoQuality(data);

        public ApiBaseFormatter OnlineUsers => new OnlineUsers(data.OnlineRidersCount);
    }
}
