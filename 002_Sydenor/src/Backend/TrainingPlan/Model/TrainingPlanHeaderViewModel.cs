/*
 * Header view model built from training plan header contract data. It copies the scalar fields and
 * converts the state, tags and last session into model types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content.Response.TrainingPlan;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.TrainingPlan.Model
{
    public class TrainingPlanHeaderViewModel : IContentData
    {
        public string Name { get; }
        public string Description { get; }
        public TrainingPlanState State { get; }
        public int TrainingUnitsCount { get; }
        public IReadOnlyList<TrainingPlanTag> Tags { get; }
        public TrainingPlanSession LastUserSession { get; }
        public TimeSpan AverageWorkloadPerWeek { get; }
        public TimeSpan ExpectedPlanDuration { get; }
        public int CoinsForCompletion { get; }

        public TrainingPlanHeaderViewModel(TrainingPlanHeaderViewModelContractData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data), $"Contract data cannot be null.");
            }

            Name = data.Name;
            Description = data.Description;
            // The state is a plain numeric cast, so the contract value must match the
            // TrainingPlanState numbering; no range check is made.
            State = (TrainingPlanState)data.State;
            TrainingUnitsCount = data.TrainingUnitsCount;
            // Null tags become an empty list, so callers can enumerate without a null check.
            Tags = data.Tags != null
                ? data.Tags.Select(t => new TrainingPlanTag(t)).ToList()
                : new List<TrainingPlanTag>();
            // LastUserSession stays null when the contract carries no session, and callers must
            // handle that case.
            LastUserSession = data.LastUserSession != null ? new TrainingPlanSession(data.LastUserSession) : null;
            AverageWorkloadPerWeek = data.AverageWorkloadPerWeek;
            ExpectedPlanDuration = data.ExpectedPlanDuration;
            CoinsForCompletion = data.CoinsForCompletion;
        }
    }
}
