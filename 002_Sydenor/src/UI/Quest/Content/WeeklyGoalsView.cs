/*
 * A weekly-goal list that plugs weekly-specific actions into the generic GoalsView. A goal's
 * call-to-action opens its deep link with its id. Its claim action asks the control component to
 * claim the goal, then shows either a coin reward or an error toast.
 */
using Sydenor.Backend.Translation;
using System;
using Sydenor.Backend.WeeklyGoal.Model;
using Sydenor.UI.Common.Dialog.GoalReward;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Quest.Content.ControlComponents;

namespace Sydenor.UI.Quest.Content
{
    public class WeeklyGoalsView :
        GoalsView<WeeklyGoalView, WeeklyGoalsViewModel, WeeklyGoalData, AllGoalsRewardData>
    {
        protected override IGoalControlComponent CreateControlComponent()
        {
            return AddComponent<WeeklyGoalsControlComponent>();
        }

        protected override void SetGoalView(WeeklyGoalView view, WeeklyGoalData data)
        {
            // Passes the goal data, the call-to-action callback, the claim callback and the unit
            // system taken from the control component. The as-cast matches the type that
            // CreateControlComponent adds; a component of any other type would make it null.
            base.SetGoalView(view,
                data,
                () => { controlComponent.InvokeGoalCta(data.DeepLinkUrl, data.Id); },
                async () =>
                {
                    // Only a successful claim shows the coins reward. The claim message is
                    // published from the reward's callback rather than right after claiming, and a
                    // failed claim shows a localized error toast instead.
                    if (await controlComponent.ClaimGoal(data.Id))
                    {
                        GoalRewardViewFactory.ShowCoinsReward(data.CoinsForCompletion,
                            () => { controlComponent.PublishClaimMessage(); });
                    }
                    else
                    {
                        ToastFactory.Create(ToastStyle.Error, I18n.Get("WeeklyGoalsFailedToClaimReward")).Show();
                    }
                },
                (controlComponent as WeeklyGoalsControlComponent).UnitSystem);
        }
    }
}
