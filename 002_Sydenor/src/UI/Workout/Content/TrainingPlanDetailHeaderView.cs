/*
 * Fills the header of a training-plan detail page from the container's plan. It sets the title and
 * description, a state tag and the plan's own tags, three formatted attributes, and a progress
 * bar. Tags and attributes are cleared before they are added, so repeated Populate calls do not
 * pile them up.
 */
using System.Linq;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.UI.Common.Tiles.Widgets;

namespace Sydenor.UI.Workout.Content
{
    public class TrainingPlanDetailHeaderView : ProgressDetailHeaderView<DetailPageHeaderContainer<TrainingPlanDetailViewModel>>
    {
        protected override void Populate()
        {
            base.Populate();
            var trainingPlan = ContentContainer.Data;

            SetTitle(trainingPlan.Name);
            SetSubtitle(trainingPlan.Description);
            ClearTags();
            // Only one state tag is shown: done for completed plans, joined for plans in progress,
            // and none for unregistered plans.
            if (trainingPlan.State == TrainingPlanState.Completed)
            {
                AddDoneTag();
            }
            else if (trainingPlan.State == TrainingPlanState.InProgress)
            {
                AddJoinedTag();
            }

            // Tags that are null or have no name are skipped. The name also forms each tag view's
            // object name.
            foreach (var tag in trainingPlan.Tags.Where(x => x != null && !string.IsNullOrEmpty(x.Name)))
            {
                var tagView = UIRect.Create<TileTagView>(MainBox, $"tag-{tag.Name}");
                tagView.Set(tag.Name, Common.Consts.Colors.Design3.Background.Canvas, tag.Color);
                AddTag(tagView);
            }

            ClearAttributes();

            var formatter = new TrainingPlanFormatter(trainingPlan);
            AddAttribute(formatter.Duration);
            AddAttribute(formatter.Workload);
            AddAttribute(formatter.Coins);

            // The bar is hidden for unregistered plans but still receives values.
            ProgressView.Active = trainingPlan.State != TrainingPlanState.NotRegistered;
            var (totalUnits, finishedUnits) = GetProgress(trainingPlan);
            ProgressView.Set(totalUnits, finishedUnits);

            NeedsLayoutChildren = true;
        }

        private static (int, int) GetProgress(TrainingPlanViewModel plan)
        {
            // With no last session, finished units count as 0. For example, a 12-unit plan with no
            // session gives (12, 0).
            return (plan.TrainingUnitsCount, plan.LastUserSession?.FinishedUnitsCount ?? 0);
        }
    }
}
