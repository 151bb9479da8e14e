/*
 * Older view model that turns a WorkoutOverview into tile data. It maps intervals to segments and
 * the recommended route overview to the workout route, and tags analytics with the workout id.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Workout.Model
{
    #region Workout models

    [Obsolete("Do not use the common detail view model - use the specific one instead.")]
    public class WorkoutViewModel : BaseTileViewModel
    {
        public int Id { get; }
        public string Name { get; }
        public IReadOnlyList<WorkoutSegment> Segments { get; }
        public SegmentType WorkoutSegmentsType { get; }
        public int Tss { get; }
        public float Duration { get; }
        public Route.Model.RouteOverview WorkoutRouteOverview { get; }
        public int CoinsForCompletion { get; }
        public IReadOnlyList<WorkoutTagViewModel> Tags { get; }
        public PartnerViewModel Partner { get; }
        public bool? TaskCompleted { get; }
        public override IAddressableViewAnalyticsData Analytics { get; }

        /// <summary>
        /// A non-null recommendationId argument overrides the one on data; the caption tag comes
        /// only from the argument.
        /// </summary>
        public WorkoutViewModel(WorkoutOverview data, string recommendationId = null, bool? taskCompleted = null, string captionTag = null)
            : base(recommendationId ?? data.RecommendationId, captionTag)
        {
            if (data == null)
            {
                throw new ArgumentNullException("WorkoutDetailViewModel cannot be created because data is null.");
            }

            // Task completion comes only from the argument and stays null unless it is passed.
            TaskCompleted = taskCompleted;

            Id = data.Id;
            Name = data.Name;
            WorkoutSegmentsType = data.WorkoutSegmentsType;
            Tss = data.Tss;
            Duration = data.Duration;
            CoinsForCompletion = data.CoinsForCompletion;
            Tags = data.Tags;
            // The partner view model is built only when data has a partner; otherwise it is null.
            Partner = data.Partner != null ? new PartnerViewModel(data.Partner) : null;
            // Segments refer to the overview's intervals list directly.
            Segments = data.Intervals;
            WorkoutRouteOverview = data.RecommendedRouteOverview;
            Analytics = new TileAddressableAnalyticsData("workout", data.Id.ToString());
        }
    }

    #endregion
}
