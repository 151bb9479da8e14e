/*
 * Fills the route detail header with name, description, branding logo and an attribute row built
 * by RouteFormatter.
 */
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.UI.Common.Tiles.Utils;

namespace Sydenor.UI.Route.Content
{
    public class RouteDetailHeaderView : DetailHeaderView<DetailPageHeaderContainer<RouteDetailViewModel>>
    {
        protected override void Populate()
        {
            var viewModel = ContentContainer.Data;
            SetTitle(viewModel.Name);
            SetSubtitle(viewModel.Description);

            // Clearing first keeps a repeated Populate from adding the attributes twice.
            ClearAttributes();
            var formatter = new RouteFormatter(viewModel);

            // Uses the first tag that counts as branding.
            SetBrandingLogo(TileUtils.TryGetBrandingLogo(viewModel.Tags.FirstOrDefault(x => TileUtils.IsBrandingTag(x))));
            AddAttribute(formatter.Length, true);
            AddAttribute(formatter.UpClimb, true);
            // A stored personal record (more than 0 seconds) replaces the estimated time; with 0
            // the estimate is shown.
            AddAttribute(viewModel.PersonalRecordSeconds > 0 ? formatter.PersonalRecord : formatter.EstimatedTime, true);
            AddAttribute(formatter.Coins, true);

            NeedsLayoutChildren = true;
        }
    }
}
