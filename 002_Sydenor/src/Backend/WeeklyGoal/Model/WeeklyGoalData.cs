/*
 * Read-only weekly goal built from its contract. The constructor rejects null, fills the GoalData
 * base fields (Id, Title, Description, IsClaimable) and then copies the weekly-only fields:
 * rewards, deep link, goal and progress type, target and progress values, and the time window.
 */
using System;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Goal.Model;

namespace Sydenor.Backend.WeeklyGoal.Model
{
    public class WeeklyGoalData : GoalData
    {
        public int ExperienceForCompletion { get; }
        public int CoinsForCompletion { get; }
        public string DeepLinkUrl { get; }
        public GoalType GoalType { get; }
        public ProgressType ProgressType { get; }
        public int TargetValue { get; }
        public float ValueProgress { get; }
        public DateTime AvailableTo { get; }
        /// <summary>
        /// A goal counts as complete only when this is later than DateTime.MinValue, so the default
        /// value means not completed.
        /// </summary>
        public DateTime CompletedAt { get; }

        public WeeklyGoalData(WeeklyGoalContractData contract)
        {
            if (contract == null)
                throw new ArgumentNullException(nameof(contract));

            Id = contract.Id;
            Title = contract.Title;
            Description = contract.Description;
            IsClaimable = contract.IsClaimable;

            ExperienceForCompletion = contract.ExperienceForCompletion;
            CoinsForCompletion = contract.CoinsForCompletion;
            DeepLinkUrl = contract.DeepLinkUrl;
            GoalType = contract.GoalType;
            ProgressType = contract.ProgressType;
            TargetValue = contract.TargetValue;
            ValueProgress = contract.ValueProgress;
            AvailableTo = contract.AvailableTo;
            CompletedAt = contract.CompletedAt;
        }
    }
}
