/*
 * Populates the slope control workout header with the title, the description as subtitle, and one
 * coins-per-minute attribute. Earlier attributes are cleared first so that repopulating does not
 * add a second one.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.ControlWorkout.Model;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;

namespace Sydenor.UI.Workout.Content.ControlWorkout
{
    public class SlopeControlWorkoutDetailHeaderView : DetailHeaderView<DetailPageHeaderContainer<SlopeControlWorkoutHeaderViewModel>>
    {
        protected override void Populate()
        {
            var headerData = ContentContainer.Data;
            
            SetTitle(headerData.Title);
            SetSubtitle(headerData.Description);

            ClearAllAttributes();
            
            //show as Coins/min like the workouts in the app
            AddAttribute(SlopeControlWorkoutFormatter.CoinsPerMinute);
        }
    }
}
