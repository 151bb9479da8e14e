/*
 * Tile summarizing the weekly goals. The constructor finds the count label and an optional
 * segmented progress in a cloned template. Set then derives reward, done and remaining counts from
 * the goal list and uses them to drive the background classes, the count text, the tags, the
 * attributes, the progress and the click action. Set finishes by turning off picking on the
 * children.
 */
using System;
using System.Linq;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using Sydenor.Backend.WeeklyGoal.Content;
using Sydenor.Backend.WeeklyGoal.Model;
using Sydenor.UI.Common.Consts;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Parts;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Tiles
{
    public class WeeklyGoalsTile : Tile
    {
        private readonly Label count;
        private readonly SegmentedProgress progress;

        public WeeklyGoalsTile(TileSizeType sizeType, WeeklyGoalsViewModel data = null) :
            this(UitkTileAssets.GetWeeklyGoalsTile(sizeType).CloneTree(), data)
        {
        }

        public WeeklyGoalsTile(VisualElement root, WeeklyGoalsViewModel data = null) : base(root)
        {
            count = root.AssertQ<Label>("CountLabel");
            
            // Plain Q is used instead of AssertQ, so the progress part is optional; when it is
            // missing, progress stays null and SetProgress does nothing.
            var progressVisualElement = root.Q("SegmentedProgress");
            progress = progressVisualElement == null ? null : new SegmentedProgress(progressVisualElement);
            if (data != null)
            {
                Set(data);
            }
        }

        public void Set(WeeklyGoalsViewModel data)
        {
            var goals = data.Data;

            bool rewardReady = data.RewardClaimable;

            // A reward is pending if any single goal is claimable or if the overall reward is
            // claimable.
            var isReward = goals.Any(g => g.IsClaimable) || rewardReady;
            // DateTime.MinValue marks an uncompleted goal. For example, with five goals where two
            // are completed and one is claimable but not completed, two goals remain.
            var remainingTasks = goals.Count(g => !g.IsClaimable && g.CompletedAt == DateTime.MinValue);
            // An empty goal list counts as done, because TrueForAll returns true when there are no
            // items.
            var isDone = goals.TrueForAll(g => g.CompletedAt > DateTime.MinValue);

            background.EnableInClassList("reward", isReward);
            // The done class is applied only when no reward is pending, so "reward" and "done" are
            // never on together.
            background.EnableInClassList("done", isDone && !isReward);

            count.text = GetCountText(data, isReward, isDone, remainingTasks);

            AddTags(data);
            AddAttributes(data);
            SetProgress(data);

            SetClickAction();

            Root.DeactivateChildrenPicking();
        }
        
        /// <summary>
        /// The click always opens the weekly goals detail screen, whatever the goal state.
        /// </summary>
        public void SetClickAction() => 
            ClickAction = () => Screens.Push(new WeeklyGoalsDetailScreenAddress());

        private void AddTags(WeeklyGoalsViewModel data)
        {
            if (tags == null)
                return;
            
            // When AllComplete holds for the goals and the reward, only the Done tag is added.
            // Otherwise only the Joined tag is added.
            if ((data.Data, data.Reward).AllComplete())
            {
                var text = I18n.Get(nameof(I18n.DoneTag));
                var tagColor = Colors.Design3.NonContextual.DarkInkBlue.Default;
                AddTag(text, Colors.Design3.NonContextual.JonquilYellow.Default, tagColor, 
                    "Images/Design3/RouteDetail/icon-checkmark", Colors.Design3.NonContextual.DarkInkBlue.Default);
                return;
            }

            var joinedText = I18n.Get(nameof(I18n.JoinedTag));
            var joinedTagColor = Colors.Design3.NonContextual.DarkInkBlue.Default;
            AddTag(joinedText, Colors.Design3.NonContextual.Eucalyptus.Default, joinedTagColor, 
                "Images/Design3/RouteDetail/icon-checkmark", Colors.Design3.NonContextual.DarkInkBlue.Default);
        }

        private void AddAttributes(WeeklyGoalsViewModel data)
        {
            if (attributes == null)
                return;
            
            var (goals, reward) = (data.Data, data.Reward);

            // Totals include the overall reward. For example, goals worth 10 and 20 coins plus a
            // 50-coin reward give 80.
            var coins = goals.Sum(x => x.CoinsForCompletion) + reward.CoinsForCompletion;
            var experience = goals.Sum(x => x.ExperienceForCompletion) + reward.ExperienceForCompletion;

            // The progress attribute is always added. Coins and experience appear only when their
            // totals are positive.
            AddAttribute(new WeeklyGoalsProgress(data.Data).GetFormattedValue(), "Images/Design3/ValueIcons/icon-yes-circle");
            if (coins > 0)
                AddAttribute(new Coins(coins).GetFormattedValue(), "Images/Design3/Tiles/icon-coin", Colors.Design3.NonContextual.JonquilYellow.Default);
            if (experience > 0)
                AddAttribute(new Experience(experience).GetFormattedValue(), "Images/Design3/ValueIcons/icon-xp", Colors.Design3.NonContextual.Eucalyptus.Default);
        }

        private void SetProgress(WeeklyGoalsViewModel data)
        {
            if (progress == null)
                return;

            // Passes the total goal count first, then the number of completed goals. For example,
            // five goals with three completed gives (5, 3).
            progress.SetProgress(data.Data.Count, data.Data.Count(g => g.CompletedAt > DateTime.MinValue));
        }

        /// <summary>
        /// The checks run in priority order: reward to collect, then all completed, then the
        /// remaining count. The data parameter is not read.
        /// </summary>
        private string GetCountText(WeeklyGoalsViewModel data, bool claimReady, bool allDone, int remainingTasks)
        {
            if (claimReady)
            {
                return I18n.Get(nameof(I18n.WeeklyGoalsRewardToCollect));
            }

            if (allDone)
            {
                return I18n.Get(nameof(I18n.WeeklyGoalsAllGoalsCompleted));
            }

            return I18n.Get(nameof(I18n.WeeklyGoalsGoalsRemaining), remainingTasks);
        }
    }
}
