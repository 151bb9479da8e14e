using System;
using System.Linq;
using Sydenor.Backend.Translation;
using Sydenor.Backend.WeeklyGoal.Content;
using Sydenor.Backend.WeeklyGoal.Model;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Common.Tiles.Widgets;
using Sydenor.UI.Common.Tiles.Widgets.Design3;
using Sydenor.UI.Common.Views;
using Sydenor.UI.Quest.Common;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Drawing;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Quest.Tiles
{
    /// <summary>
    /// Detail-page tile for weekly goals: picks a background by claim state, then shows progress,
    /// coins and experience attributes, joined/done tags and a completed-count progress bar.
    /// </summary>
    public class WeeklyGoalsDetailTileView : AdvancedTileView, ISettableTile<WeeklyGoalsTileContainer>
    {
        private const string CollectRewardImage = "Images/Design3/WeeklyGoals/collectRewardBackground";
        private const string AllTasksDoneImage = "Images/Design3/WeeklyGoals/allDoneBackground";
        private const string TasksRemainingImage = "Images/Design3/WeeklyGoals/tasksToDoBackground";

        private ProgressBarView progressBarView;

        private TileTagView joinedTagView, completedTagView;

        public new WeeklyGoalsTileContainer Data { get => base.Data as WeeklyGoalsTileContainer; set => base.Data = value; }

        protected override void Initialize()
        {
            base.Initialize();

            joinedTagView = AddTag("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("JoinedTag").ToUpper(), Colors.Design3.NonContextual.Eucalyptus.Default, Colors.Design3.NonContextual.DarkInkBlue.Default, Colors.Design3.NonContextual.DarkInkBlue.Default);
            completedTagView = AddTag("Images/Design3/Tiles/icon-tag-checkmark", I18n.Get("DoneTag").ToUpper(), Colors.Design3.NonContextual.JonquilYellow.Default, Colors.Design3.NonContextual.DarkInkBlue.Default, Colors.Design3.NonContextual.DarkInkBlue.Default);

            SetTitle(I18n.Get("WeeklyGoalsTitle"));

            this.progressBarView = UIRect.Create<ProgressBarView>(transform, "progressBarView");
        }

        public void Set(WeeklyGoalsTileContainer dataContainer, UnitSystem unitSystem)
        {
            this.SetDetailPageAddress(new WeeklyGoalsDetailScreenAddress());

            var goals = dataContainer.Data.Data;
            bool rewardClaimable = dataContainer.Data.RewardClaimable;

            // A pending overall reward counts as claimable even when no single goal is, so the
            // collect background wins over all-done.
            bool anyClaimable = goals.Any(g => g.IsClaimable) || rewardClaimable;
            // A goal counts as done once CompletedAt is later than DateTime.MinValue; TrueForAll
            // returns true for an empty list, so no goals selects the all-done background.
            bool allTasksDone = goals.TrueForAll(g => g.CompletedAt > DateTime.MinValue);
            if (anyClaimable)
            {
                backgroundImage.Texture = Resources.Load<Texture>(CollectRewardImage);
            }
            else if (allTasksDone)
            {
                backgroundImage.Texture = Resources.Load<Texture>(AllTasksDoneImage);
            }
            else
            {
                backgroundImage.Texture = Resources.Load<Texture>(TasksRemainingImage);
            }

            // The background is already set by this point; with no goals the subtitle, attributes,
            // tags and progress bar keep whatever they showed before.
            if (goals.IsNullOrEmpty())
            {
                return;
            }

            // The end time is read from the first goal only, so all goals are taken to share the
            // same end.
            var endTime = goals.First().AvailableTo;

            joinedTagView.Set(I18n.Get("JoinedTag").ToUpper());
            completedTagView.Set(I18n.Get("DoneTag").ToUpper());

            this.SetTitle(I18n.Get("WeeklyGoalsTitle"));
            this.SetSubtitle(WeeklyGoalTimeHelper.GetWeeklyGoalEndText(endTime));

            var rewardData = dataContainer.Data.Reward;

            var formatter = new WeeklyGoalsFormatter(goals, rewardData);

            // Attributes are cleared first so repeated Set calls replace the three entries instead
            // of appending more.
            this.ClearAttributes();
            this.AddAttribute(formatter.Progress, true);
            this.AddAttribute(formatter.Coins, true);
            this.AddAttribute(formatter.Experience, true);

            var allComplete = (goals, rewardData).AllComplete();
            this.joinedTagView.Active = !allComplete;
            this.completedTagView.Active = allComplete;

            // Total is the goal count and progress uses the same done rule as above, e.g. 5 goals
            // with 3 done shows 3 of 5.
            progressBarView.Set(goals.Count, goals.Count(g => g.CompletedAt > DateTime.MinValue));
            progressBarView.Active = !allComplete;
        }

        private void LayoutProgressView()
        {
            // 24 px inset on each side, with the bar's bottom edge 24 px above the tile's bottom.
            progressBarView.Width = Width - 48f;
            progressBarView.TrimHeight();
            progressBarView.Left = 24f;
            progressBarView.Bottom = Height - 24f;
            progressBarView.NeedsLayoutChildren = true;
        }


        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            backgroundGradient.Size = Size;
            this.LayoutProgressView();
        }
    }
}
