/*
 * SetProgress(total, done) fills the bar with done over total. 3 of 12 gives 0.25, and 0 of 0
 * gives 0, which is an empty bar.
 */
using PeldaRia.UI;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using Sydenor.UI.Common.Views.ProgressSegmentView;
using Xunit;

namespace Sydenor.Tests.UI
{
    public class DetailProgressViewTests
    {
        [Fact]
        public void An_item_with_no_units_yet_shows_an_empty_bar()
        {
            var view = UIRect.Create<DetailProgressView>(name: "progress");

            view.SetProgress(0, 0);

            Assert.Equal(0f, view.GetComponentInChildren<ProgressSegmentView>().Value);

            view.SetProgress(12, 3);
            Assert.Equal(0.25f, view.GetComponentInChildren<ProgressSegmentView>().Value);
        }
    }
}
