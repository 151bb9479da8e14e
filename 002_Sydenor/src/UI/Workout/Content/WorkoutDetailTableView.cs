/*
 * After the base table populates, fills the workout detail table with four values from
 * WorkoutTableFormatter in this order: average watts, If, minimum FTP and maximum FTP.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;

namespace Sydenor.UI.Workout.Content {
    public class WorkoutDetailTableView : DetailTableView<DetailPageDataTableContainer<WorkoutTableViewModel>> {
        protected override void Populate() {
            base.Populate();

            var formatter = new WorkoutTableFormatter(ContentContainer.Data);
            AddValue(formatter.AverageWatts);
            AddValue(formatter.If);
            AddValue(formatter.MinFtp);
            AddValue(formatter.MaxFtp);
        }
    }
}
