/*
 * Copies the full-completion reward of the weekly goals from its contract into read-only
 * properties: experience and coins granted, completion time and the claimable flag.
 */
using System;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.WeeklyGoal.Model
{
    public class AllGoalsRewardData
    {
        public int ExperienceForCompletion { get; }
        public int CoinsForCompletion { get; }
        /// <summary>
        /// The extension methods treat DateTime.MinValue here as not yet completed.
        /// </summary>
        public DateTime CompletedAt { get; }
        public bool IsClaimable { get; }

        public AllGoalsRewardData(WeeklyGoalsFullCompletionRewardContractData contract)
        {
            if (contract == null)
                throw new ArgumentNullException(nameof(contract));

            ExperienceForCompletion = contract.ExperienceForCompletion;
            CoinsForCompletion = contract.CoinsForCompletion;
            CompletedAt = contract.CompletedAt;
            IsClaimable = contract.IsClaimable;
        }
    }
}
