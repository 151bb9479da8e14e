/*
 * Fills the free workout page header with fixed localised title and subtitle text, then clears any
 * existing attributes and adds a single coins-per-minute attribute formatted from the page's view
 * model.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Workout.Content.FreeWorkout
{
    public class FreeWorkoutDetailHeaderView : DetailHeaderView<DetailPageHeaderContainer<FreeWorkoutViewModel>>
	{
        protected override void Populate()
        {
            var viewModel = this.ContentContainer.Data;

            this.SetTitle(I18n.Get("FreeWorkoutModeLabel"));
            this.SetSubtitle(I18n.Get("FreeWorkoutModeDescription"));

            this.ClearAllAttributes();
            var attrFormatter = new FreeWorkoutFormatter(viewModel);

            this.AddAttribute(attrFormatter.CoinsPerMinute);
        }
    }
}
