/*
 * Shows one stage of a long-term challenge as a column: a centred title, with the stage's
 * monthly-plan rewards and then its yearly-plan rewards stacked below. Set fills the title from
 * the zero-based stage index and colours it for completion. It hands each reward set to a
 * RewardsView and dims the view for the plan the user doesn't hold. LayoutChildren splits the
 * height left under the title between the two reward rows.
 */
using Sydenor.Backend.LongTermChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.LongTermChallenge.Content
{
    /// <summary>
    /// One stage column of the challenge progress: the stage title, then its monthly-plan and
    /// yearly-plan rewards. Rewards the user cannot get are dimmed.
    /// </summary>
    public class LongTermChallengeStageRewardItem : UIView
    {
        private const float PreferredWidth = 192f;
        private const float Space = 16f;
        private const float DimmedAlpha = 0.4f;

        private UILabel stageLabel;

        public RewardsView MonthlyRewardView { get; private set; }

        public RewardsView YearlyRewardView { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            stageLabel = LabelFactory.Design3.Create(transform, nameof(stageLabel), LabelStyles.Text24Bold, Colors.Design3.Text.Default);
            stageLabel.Alignment = TextAnchor.MiddleCenter;
            MonthlyRewardView = Create<RewardsView>(transform, nameof(MonthlyRewardView));
            YearlyRewardView = Create<RewardsView>(transform, nameof(YearlyRewardView));
        }

        /// <summary>
        /// The width is fixed at 192 only when a caller asks for it; otherwise it keeps whatever
        /// width the parent gives.
        /// </summary>
        public void SetPrefferedWidth() => Width = PreferredWidth;

        public void Set(LongTermChallengeStageData stage, int index, bool completed, bool hasYearlySubscription)
        {
            // The index is zero-based, so index 0 is titled as stage 1.
            stageLabel.Text = I18n.Get("LongTermChallengeStageTitle", index + 1);
            stageLabel.Color = completed ? Colors.Design3.NonContextual.JonquilYellow.Default : Colors.Design3.Text.Default;
            SetRewards(MonthlyRewardView, stage.Rewards);
            SetRewards(YearlyRewardView, stage.YearlyPlanRewards);
            // With a yearly subscription the monthly rewards drop to 0.4 alpha and the yearly
            // rewards are fully opaque; without one it is the other way round.
            MonthlyRewardView.Alpha = hasYearlySubscription ? DimmedAlpha : 1f;
            YearlyRewardView.Alpha = hasYearlySubscription ? 1f : DimmedAlpha;
            NeedsLayoutChildren = true;
        }

        private static void SetRewards(RewardsView view, LongTermChallengeStageRewardData rewards)
        {
            // A null reward set, or null parts, becomes zero coins, zero experience and an empty
            // part list, so RewardsView never receives a null.
            view.SetRewards(rewards?.Coins ?? 0, rewards?.Experience ?? 0,
                rewards?.Parts?.ConvertAll(p => p.ImageUrl).ToArray() ?? new string[0]);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            stageLabel.Width = Width;
            stageLabel.Height = stageLabel.TextComponent.preferredHeight;
            stageLabel.Top = 0f;
            // The two rows share what is left after the title and two 16-unit gaps, e.g. a
            // 300-high column with a 28-high title gives (300 − 28 − 32) / 2 = 120 each.
            var rewardsHeight = (Height - stageLabel.Height - 2f * Space) / 2f;
            MonthlyRewardView.Size = YearlyRewardView.Size = new Vector2(Width, rewardsHeight);
            MonthlyRewardView.Top = stageLabel.Bottom + Space;
            YearlyRewardView.Top = MonthlyRewardView.Bottom + Space;
            // The reward rows must lay out again because RewardsView scales its items to its own
            // size, and that size just changed.
            MonthlyRewardView.NeedsLayoutChildren = YearlyRewardView.NeedsLayoutChildren = true;
        }
    }
}
