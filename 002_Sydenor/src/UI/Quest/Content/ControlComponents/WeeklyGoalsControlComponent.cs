/*
 * Control component for the weekly goals header. It claims single goals and the all-goals reward
 * through the weekly goal manager, records each claim in analytics, and publishes
 * WeeklyGoalClaimedMessage when asked. It never reloads goals itself.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.User;
using Sydenor.Backend.WeeklyGoal;
using Sydenor.UI.Sys.RemoteAnalytics;
using PeldaRia.UI;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Quest.Content.ControlComponents
{
    public class WeeklyGoalsControlComponent : GoalsControlComponent
    {
        private WeeklyGoalManager weeklyGoalsManager;
        private IUserProfileManager userProfileManager;
        private WeeklyGoalsHeaderView view;

        /// <summary>
        /// Reads the current user's unit system on every access. Valid only after Awake has
        /// resolved the profile manager.
        /// </summary>
        public UnitSystem UnitSystem => userProfileManager.GetUser().UnitSystem;
        
        public override void Awake()
        {
            base.Awake();
            view = GetComponent<WeeklyGoalsHeaderView>();
            weeklyGoalsManager = IoC.Get<WeeklyGoalManager>();
            userProfileManager = IoC.Get<IUserProfileManager>();
        }

        public override void PublishClaimMessage()
        {
            messenger.PublishOnUIThread(new WeeklyGoalClaimedMessage());
        }

        protected override UIView GetView()
        {
            return view;
        }

        public override void ReloadGoals()
        {
            
        }

        public override async Task<bool> ClaimGoal(string goalId)
        {
            await base.ClaimGoal(goalId);
            // Passes the manager's result through unchanged. Exceptions from the manager are not
            // caught here.
            return await weeklyGoalsManager.ClaimWeeklyGoal(goalId);
        }

        public async Task<bool> ClaimReward()
        {
            // Uses a fixed analytics path instead of a goal id, since this reward covers all
            // weekly goals together.
            uiAnalyticsManager.SendInteraction(GetView(), "all-weekly-goals/claim");
            return await weeklyGoalsManager.ClaimReward();
        }
    }
}
