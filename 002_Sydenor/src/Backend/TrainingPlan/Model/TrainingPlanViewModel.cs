/*
 * General view model for a training plan, built from plan contract data and an optional
 * recommendation id. It converts raw seconds and days into TimeSpans and derives the average
 * weekly workload from the total duration and the expected duration. It derives the plan state
 * from the user's last session. The detail view model extends this type, and the obsolete tile
 * constructor reads its fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content.Response.TrainingPlan;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.TrainingPlan.Model
{
    [Obsolete("Do not use the common detail view model - use the specific one instead.")]
    public class TrainingPlanViewModel : BaseTileViewModel
    {
        public int Id { get; }
        public string Name { get; }
        public string Description { get; }
        public Uri BackgroundImageUrl { get; }
        public TimeSpan TotalTrainingUnitsDuration { get; }
        public int BlocksCount { get; }
        public int CoinsForCompletion { get; }
        public TimeSpan ExpectedPlanDuration { get; }
        public int TrainingUnitsCount { get; }
        public IReadOnlyList<TrainingPlanTag> Tags { get; }
        public TrainingPlanSession LastUserSession { get; }
        public TrainingPlanState State { get; }
        public TimeSpan AverageWorkloadPerWeek { get; }
        public override IAddressableViewAnalyticsData Analytics { get; }

        /// <summary>
        /// A null recommendation id reaches the base as an empty string.
        /// </summary>
        public TrainingPlanViewModel(TrainingPlanContractData container, string recommendationId = null) : base(
            recommendationId ?? string.Empty)
        {
            if (container == null)
                throw new ArgumentNullException($"{nameof(TrainingPlanViewModel)} cannot be created because container is null.");

            Id = container.Id;
            Name = container.Name;
            Description = container.Description;
            Uri uri;
            // An invalid or relative URL leaves BackgroundImageUrl null instead of throwing.
            if (Uri.TryCreate(container.BackgroundImageUrl, UriKind.Absolute, out uri))
                BackgroundImageUrl = uri;
            TotalTrainingUnitsDuration = TimeSpan.FromSeconds(container.TotalDurationSeconds);
            BlocksCount = container.BlocksCount;
            CoinsForCompletion = container.CoinsForCompletion;
            // The contract gives the duration in days; for example, 28 gives a 28-day TimeSpan.
            ExpectedPlanDuration = TimeSpan.FromDays(container.ExpectedDurationDays);
            TrainingUnitsCount = container.TrainingUnitsCount;
            Tags = container.Tags == null
                ? new List<TrainingPlanTag>().AsReadOnly()
                : container.Tags.Select(t => new TrainingPlanTag(t)).ToList().AsReadOnly();
            LastUserSession = container.LastUserSessionContract != null
                ? new TrainingPlanSession(container.LastUserSessionContract)
                : null;
            // Weekly workload is the total training seconds divided by the plan length in weeks.
            // For example, 36000 s over 28 days (4 weeks) gives 9000 s, which is 2.5 h per week. A
            // zero-day plan is guarded and yields zero.
            AverageWorkloadPerWeek = ExpectedPlanDuration.TotalDays != 0
                ? TimeSpan.FromSeconds(TotalTrainingUnitsDuration.TotalSeconds / (ExpectedPlanDuration.TotalDays / 7d))
                : TimeSpan.Zero;
            // This must run after LastUserSession is set, because the state is derived from it.
            State = TrainingStateFromSession(LastUserSession);

            Analytics = new TileAddressableAnalyticsData("training-plan", Id.ToString());
        }

        /// <summary>
        /// No session or a cancelled session maps to NotRegistered, Active maps to InProgress, and
        /// Completed maps to Completed. Any other session state throws AggregateException.
        /// </summary>
        private static TrainingPlanState TrainingStateFromSession(TrainingPlanSession session)
        {
            if (session == null)
                return TrainingPlanState.NotRegistered;

            switch (session.State)
            {
                case TrainingPlanSessionState.Active:
                    return TrainingPlanState.InProgress;
                case TrainingPlanSessionState.Completed:
                    return TrainingPlanState.Completed;
                case TrainingPlanSessionState.Cancelled:
                    return TrainingPlanState.NotRegistered;
                default:
                    throw new AggregateException("Unknown TrainingPlanSessionState");
            }
        }
    }
}
