/*
 * Quest row: casts GoalData to QuestData to set claim state, the "+coins" text and the CTA text.
 * Its progress bar shows completed sub-goals out of the total and is hidden for quests with fewer
 * than two sub-goals.
 */
using System;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Goal.Model;
using Sydenor.Backend.QuestLog.Model;

namespace Sydenor.UI.Quest.Content
{
    public class QuestView : GoalView
    {
        public override void Set(GoalData goalData, Action ctaAction, Action claimAction, UnitSystem unitSystem)
        {
            base.Set(goalData, ctaAction, claimAction, unitSystem);
            
            // A GoalData that is not QuestData makes this cast throw InvalidCastException.
            var questData = (QuestData)goalData;
            
            // A quest counts as completed when UnlockedAt is later than DateTime.MinValue, the
            // same rule the header uses.
            SetClaim(questData.IsClaimable, questData.UnlockedAt > DateTime.MinValue, 
                questData.GetCtaDeepLink());

            coinsLabel.Text = $"+{questData.Coins}";
            CtaButton.Text = questData.GetCtaButtonText();
        }

        public override bool IsGoalComplete(GoalData goalData)
        {
            return ((QuestData)goalData).IsComplete();
        }

        protected override void SetInProgress(GoalData goalData, UnitSystem unitSystem)
        {
            // The base call always gets metric units, whatever unitSystem is passed.
            base.SetInProgress(goalData, UnitSystem.Metric);

            var questData = (QuestData)goalData;
            var progressbarTotal = questData.Goals.Count;
            // Example: 3 sub-goals with 2 completed shows the bar set to (3, 2); with a single
            // sub-goal the bar is set but hidden.
            ProgressBarView.Active = progressbarTotal > 1;
            ProgressBarView.Set(progressbarTotal, questData.GetCompletedGoals());
        }
    }
}
