/*
 * Fills the route data table with seven values from RouteFormatter, in the fixed order below.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using static Sydenor.UI.Common.Formatting.ApiFormatters;

namespace Sydenor.UI.Route.Content
{
    public class RouteDetailTableView : DetailTableView<DetailPageDataTableContainer<RouteDetailViewModel>>
    {
        protected override void Populate()
        {
            base.Populate();

            // One formatter is built per Populate from the current data and shared by all rows.
            var formatter = new RouteFormatter(ContentContainer.Data);

            AddValue(formatter.CountryCode);
            AddValue(formatter.VideoQuality, false);
            AddValue(formatter.AvgSlope, false);
            AddValue(formatter.OnlineUsers);
            AddValue(formatter.UpClimb, false);
            AddValue(formatter.Rating, false);
            AddValue(formatter.MaxSlope, false);
        }
    }
}
