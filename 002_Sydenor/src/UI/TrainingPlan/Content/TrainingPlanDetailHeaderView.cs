/*
 * Fills the training plan detail header from its view model: title, description, a status tag, the
 * plan's own tags, duration, workload and coin attributes, and a progress bar. Tags and attributes
 * are cleared before they are rebuilt, so calling Populate again does not duplicate them.
 */
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Tiles.Widgets;
using ArApp.Bff.Model.Content.Response.TrainingPlan;
using PeldaRia.UI;
using TrainingPlanState = Sydenor.Backend.TrainingPlan.Model.TrainingPlanState;
using System.Linq;
using UnityEngine;

namespace Sydenor.UI.TrainingPlan.Content
{
    public class TrainingPlanDetailHeaderView : ProgressDetailHeaderView<DetailPageHeaderContainer<TrainingPlanHeaderViewModel>>
    {
        protected override void Populate()
        {
            base.Populate();

            var data = ContentContainer.Data;

            SetTitle(data.Name);
            SetSubtitle(data.Description);

            ClearTags();

            if (data.State == TrainingPlanState.Completed)
            {
                AddDoneTag();
            }
            else if (data.State == TrainingPlanState.InProgress)
            {
                AddJoinedTag();
            }

            // Skips null tags and tags without a name, so no blank tag view is created.
            foreach (var tag in data.Tags.Where(x => x != null && !string.IsNullOrEmpty(x.Name)))
            {
                TileTagView tagView = UIRect.Create<TileTagView>(MainBox, $"tag-{tag.Name}");
                tagView.Set(tag.Name, Colors.Design3.Background.Canvas, tag.Color);
                AddTag(tagView);
            }

            // Attributes
            ClearAttributes();
            var formatter = new TrainingPlanHeaderFormatter(data);
            AddAttribute(formatter.Duration);
            AddAttribute(formatter.Workload);
            AddAttribute(formatter.Coins);

            // The progress bar is hidden only for plans the user has not joined, but its values
            // are still set below.
            ProgressView.Active = data.State != TrainingPlanState.NotRegistered;

            var progressData = GetProgress(data);

            var currentProgress = progressData.latestUnit;
            var totalProgress = progressData.totalUnits;

            ProgressView.Set(totalProgress, currentProgress);

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Returns the plan's total unit count and the finished unit count from the last session.
        /// When there is no last session, finished is 0, so the bar shows 0 of the total.
        /// </summary>
        private static (int totalUnits, int latestUnit) GetProgress(TrainingPlanHeaderViewModel plan)
        {
            return (
              plan.TrainingUnitsCount,
              plan.LastUserSession?.FinishedUnitsCount ?? 0
            );
        }
    }
}
