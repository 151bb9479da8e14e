/*
 * Tile view model for the weekly goals overview, built either from contract data or from goals and
 * a reward that are already converted. Both constructors pass an empty string to GoalsViewModel
 * and set the same analytics data, with the "weekly-goals" name and the default tile id.
 * RewardClaimable reads the reward's own flag, so the flag handed to the base does not decide it.
 */
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Content.Response.WeeklyGoals;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Goal.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.WeeklyGoal.Model
{
    public class WeeklyGoalsViewModel : GoalsViewModel<WeeklyGoalData, AllGoalsRewardData>
    {
        private const string DefaultWeeklyGoalsTileId = "tile";

        public override bool RewardClaimable => Reward?.IsClaimable ?? false;

        public WeeklyGoalsViewModel(WeeklyGoalsOverviewTileViewModelContractData data)
            : base(
                data.Goals?.ConvertAll(x => new WeeklyGoalData(x)),
                data.Reward != null ? new AllGoalsRewardData(data.Reward) : null,
                data.Reward?.IsClaimable ?? false,
                string.Empty)
        {
            if(data == null)
                throw new ArgumentNullException(nameof(data));

            Analytics = new TileAddressableAnalyticsData(
                "weekly-goals",
                DefaultWeeklyGoalsTileId);
        }

        public WeeklyGoalsViewModel(
            List<WeeklyGoalData> goals,
            AllGoalsRewardData reward = null,
            bool rewardClaimable = false)
            : base(goals, reward, rewardClaimable, string.Empty)
        {
            Analytics = new TileAddressableAnalyticsData(
                "weekly-goals",
                DefaultWeeklyGoalsTileId);
        }

        public override IAddressableViewAnalyticsData Analytics { get; }
    }
}
