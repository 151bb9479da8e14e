/*
 * Header content for the weekly goals screen, copied from its contract: the number of goals and of
 * completed goals, when the goals end, and the full-completion reward's experience, coins,
 * completion time and claimable flag.
 */
using System;
using ArApp.Bff.Model.Content.Response.WeeklyGoals;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.WeeklyGoal.Model
{
    public class WeeklyGoalsHeaderViewModel : IContentData
    {
        public int GoalsCount { get; }
        /// <summary>
        /// Taken as sent and not checked against GoalsCount.
        /// </summary>
        public int CompletedGoalsCount { get; }
        public DateTime AvailableTo { get; }
        public int FullCompletionRewardExperience { get; }
        public int FullCompletionRewardCoins { get; }
        public DateTime FullCompletionCompletedAt { get; }
        public bool FullCompletionIsClaimable { get; }

        public WeeklyGoalsHeaderViewModel(WeeklyGoalsHeaderViewModelContractData data)
        {
            // A null contract throws instead of yielding a header of zero counts.
            if (data == null)
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");

            GoalsCount = data.GoalsCount;
            CompletedGoalsCount = data.CompletedGoalsCount;
            AvailableTo = data.AvailableTo;
            FullCompletionRewardExperience = data.FullCompletionRewardExperience;
            FullCompletionRewardCoins = data.FullCompletionRewardCoins;
            FullCompletionCompletedAt = data.FullCompletionCompletedAt;
            FullCompletionIsClaimable = data.FullCompletionIsClaimable;
        }
    }
}
