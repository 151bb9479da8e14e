/*
 * Wraps one route detail and turns its fields into formatter objects for display, one property per
 * attribute. Each getter builds a new formatter from the stored data every time it is read, so
 * nothing is cached and each value reflects the data as it is at that moment.
 */
using System.Linq;
using ArApp.Bff.Model.Content.Response.Route;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.Common.Formatting;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;

namespace Sydenor.UI.Route.Content
{
    /// <summary>
    /// Attributes of a route detail, for the uGUI route detail header and table.
    /// </summary>
    public class RouteFormatter
    {
        private readonly RouteDetailViewModel data;

        public RouteFormatter(RouteDetailViewModel data)
        {
            this.data = data;
        }

        public ApiBaseFormatter Length => new Distance(data.DistanceMeters);

        public ApiBaseFormatter UpClimb => new Climb(data.AscendedMeters);

        public ApiBaseFormatter PersonalRecord => new PersonalBest(data.PersonalRecordSeconds);

        public ApiBaseFormatter EstimatedTime => new EstimatedTime(data.EstimatedTimeSeconds);

        /// <summary>
        /// Coins are hidden when the completion reward is zero or less.
        /// </summary>
        public ApiBaseFormatter Coins => new Coins(data.CoinsForCompletion) { ShouldShow = data.CoinsForCompletion > 0 };

        public ApiBaseFormatter CountryCode => new CountryCode(data.CountryCodeIso, true);

        /// <summary>
        /// Both slopes use the Slope formatter and differ only in the localization key that labels
        /// them.
        /// </summary>
        public ApiBaseFormatter AvgSlope => new Slope(data.AvgPercent).SetLocalazyKey("RouteDetailTableAvgSlope");

        public ApiBaseFormatter MaxSlope => new Slope(data.MaxPercent).SetLocalazyKey("RouteDetailTableMaxSlope");

        public ApiBaseFormatter OnlineUsers => new OnlineUsers(data.OnlineRidersCount);

        /// <summary>
        /// Rating is cast to float for the formatter.
        /// </summary>
        public ApiBaseFormatter Rating => new Rating((float)data.Rating);

        /// <summary>
        /// The video-quality attribute reads the table model, so one is made from the detail's
        /// videos and AR flag.
        /// </summary>
        public ApiBaseFormatter VideoQuality => new VideoQuality(new RouteTableViewModel(new RouteTableViewModelContractData
        {
            IsAr = data.IsAr,
            VideoSet = data.VideoSet?.Select(v => new RouteVideoSetContractData
            {
                Url = v.Url, IsOpticalFlow = v.IsOpticalFlow, Quality = v.Quality, SizeBytes = v.SizeBytes
            }).ToList()
        }));
    }
}
