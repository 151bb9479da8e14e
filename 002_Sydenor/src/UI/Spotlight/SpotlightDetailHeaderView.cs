/*
 * Fills the spotlight detail header from the view model: the title as the heading, the subtitle as
 * the top text and the description as the subtitle, with a minimum height of 392 and a bottom
 * margin of 16.
 */
using NodaTime;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Spotlight.Model;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;

namespace Sydenor.UI.Spotlight
{
    public class SpotlightDetailHeaderView : DetailHeaderView<DetailPageHeaderContainer<SpotlightDetailViewModel>>
    {
        protected override float MinHeight => 392;
        protected override float BottomMargin => 16;

        protected override void Populate()
        {
            var content = ContentContainer.Data;
            SetTitle(content.Title);
            SetTopText(content.Subtitle);
            SetSubtitle(content.Description);
        }
    }
}
