/*
 * Tile view model for a training plan. It is built either from dedicated tile contract data or,
 * through an obsolete constructor, from the older TrainingPlanViewModel. Both paths fill the same
 * fields and differ only in how progress and analytics are obtained. The contract path takes
 * progress straight from the contract. The legacy path derives progress from the last session's
 * finished unit count measured against the plan's unit count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content.Response.TrainingPlan;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Recommendation.Model;
using PeldaRia.Analytics;

// ReSharper disable InvertIf

namespace Sydenor.Backend.TrainingPlan.Model
{
    public class TrainingPlanTileViewModel : BaseTileViewModel
    {
        public int Id { get; }
        public string Name { get; }
        public string Description { get; }
        public Uri BackgroundImageUrl { get; }
        public TimeSpan TotalTrainingUnitsDuration { get; }
        public int CoinsForCompletion { get; }
        public TimeSpan ExpectedPlanDuration { get; }
        public TimeSpan AverageWorkloadPerWeek { get; }
        public int TrainingUnitsCount { get; }
        public IReadOnlyList<TrainingPlanTag> Tags { get; }
        public TrainingPlanState State { get; }
        public ProgressData Progress { get; }
        public override IAddressableViewAnalyticsData Analytics { get; }

        public TrainingPlanTileViewModel(TrainingPlanTileViewModelContractData data) : base(string.Empty, data.CaptionTag)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");

            Id = data.Id;
            Name = data.Name;
            Description = data.Description;
            // new Uri throws for a null or unparsable URL, so that case fails construction; the
            // legacy constructor instead copies an already parsed Uri, which may be null.
            BackgroundImageUrl = new Uri(data.BackgroundImageUrl);

            TotalTrainingUnitsDuration = data.TotalTrainingUnitsDuration;
            CoinsForCompletion = data.CoinsForCompletion;
            ExpectedPlanDuration = data.ExpectedPlanDuration;
            AverageWorkloadPerWeek = data.AverageWorkloadPerWeek;
            TrainingUnitsCount = data.TrainingUnitsCount;
            Tags = data.Tags != null
                ? data.Tags.Select(t => new TrainingPlanTag(t)).ToList()
                : new List<TrainingPlanTag>();
            // The state is a numeric cast from the contract value and has no range check.
            State = (TrainingPlanState)data.State;

            // Progress stays null when the contract has none.
            Progress = data.Progress != null ? new ProgressData(data.Progress) : null;
            // Analytics identify the tile by the "training-plan" kind and the plan id as text.
            Analytics = new TileAddressableAnalyticsData("training-plan", Id.ToString());
        }

        [Obsolete("Do not use this ctor anymore - it is used just in time of migration content provider to BFF")]
        public TrainingPlanTileViewModel(TrainingPlanViewModel data) : base(data.RecommendationId)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data), "Source cannot be null.");

            Id = data.Id;
            Name = data.Name;
            Description = data.Description;
            BackgroundImageUrl = data.BackgroundImageUrl;
            TotalTrainingUnitsDuration = data.TotalTrainingUnitsDuration;
            CoinsForCompletion = data.CoinsForCompletion;
            ExpectedPlanDuration = data.ExpectedPlanDuration;
            AverageWorkloadPerWeek = data.AverageWorkloadPerWeek;
            TrainingUnitsCount = data.TrainingUnitsCount;
            // Shares the source's tag list instead of converting the tags again.
            Tags = data.Tags;
            State = data.State;

            // There is no progress when the plan has no units or the source has no last session.
            // Otherwise, 3 finished units out of 12 gives Current 3 and Target 12.
            Progress = data.TrainingUnitsCount < 1 || data.LastUserSession == null
                ? null
                : new ProgressData(new ProgressContractData
                {
                    Current = data.LastUserSession.FinishedUnitsCount,
                    Target = data.TrainingUnitsCount
                });

            // Reuses the source's analytics object, which the source builds from the same
            // "training-plan" kind and id.
            Analytics = data.Analytics;
        }
    }
}
