/*
 * Holds what a workout tile shows: name, segments, TSS, duration, coin reward, tags, partner,
 * route summary and analytics. It can be built from the older WorkoutViewModel or from BFF tile
 * contract data. The two paths fill different fields: ShowFtpTestPromo and
 * FromInactiveTrainingPlan are set only from contract data and stay false otherwise, while a
 * recommendation id comes only from the older model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Content.Response.Workout;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Api;
using Sydenor.Backend.Route.Model;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Workout.Model
{
    public class WorkoutTileViewModel : BaseTileViewModel
    {

        public int Id { get; }
        public string Name { get; }
        public IReadOnlyList<WorkoutSegment> Segments { get; }
        public int Tss { get; }
        public float Duration { get; }
        public int CoinsForCompletion { get; }
        public IReadOnlyList<WorkoutTagViewModel> Tags { get; }
        public PartnerViewModel Partner { get; }
        public bool FromInactiveTrainingPlan { get; }
        public bool? TaskCompleted { get; }

        public bool ShowFtpTestPromo { get; }

        public int RouteId { get; }
        public RouteGeometryPointData[] SimpleRouteGeometry { get; }
        public double RouteAscendedMeters { get; }
        public override IAddressableViewAnalyticsData Analytics { get; }

        /// <summary>
        /// Recommendation id and caption tag come from the older model, and its analytics object is
        /// reused rather than rebuilt.
        /// </summary>
        [Obsolete("Do not use this ctor anymore - it is used just in time of migration content provider to BFF")]
        public WorkoutTileViewModel(WorkoutViewModel data)
            : base(data.RecommendationId, data.CaptionTag)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            }

            Id = data.Id;
            Name = data.Name;
            Segments = data.Segments;
            Tss = data.Tss;
            Duration = data.Duration;
            CoinsForCompletion = data.CoinsForCompletion;
            Tags = data.Tags;
            Partner = data.Partner;

            TaskCompleted = data.TaskCompleted;
            // Without a route overview, RouteId falls back to 0, SimpleRouteGeometry to null and
            // RouteAscendedMeters to 0.
            RouteId = data.WorkoutRouteOverview?.Id ?? 0;
            SimpleRouteGeometry = data.WorkoutRouteOverview?.SimplifiedGeometryPoints.ToArray();
            RouteAscendedMeters = data.WorkoutRouteOverview?.AscendedMeters ?? 0;
            Analytics = data.Analytics;
        }

        /// <summary>
        /// Contract data carries no recommendation id, so the base gets an empty string.
        /// </summary>
        public WorkoutTileViewModel(WorkoutTileViewModelContractData data) : base(string.Empty, data.CaptionTag)
        {
            if (data is null)
            {
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            }

            Id = data.Id;
            Name = data.Name;
            var dataSegments = data.Segments;
            // Segments and tags stay null rather than empty when the contract omits them; each
            // contract item is wrapped in its own view model.
            Segments = dataSegments is not null
                ? dataSegments.Select(s => new WorkoutSegment(s)).ToList()
                : null;

            Tss = data.Tss;
            Duration = data.Duration;
            CoinsForCompletion = data.CoinsForCompletion;
            
            var dataTags = data.Tags;
            Tags = dataTags is not null
                ? dataTags.Select(tag => new WorkoutTagViewModel(tag.Slug, tag.Name)).ToList()
                : null;
            
            var dataTagsPartner = data.Partner;
            Partner = dataTagsPartner is not null ? new PartnerViewModel(dataTagsPartner) : null;

            TaskCompleted = data.TaskCompleted;
            ShowFtpTestPromo = data.ShowFtpTestPromo;
            FromInactiveTrainingPlan = data.FromInactiveTrainingPlan;
            RouteId = data.RouteId;
            SimpleRouteGeometry = data.SimpleRouteGeometry.ToRouteGeometryPointData();
            RouteAscendedMeters = data.RouteAscendedMeters;
            // Analytics is tagged workout with the id as text, so id 42 gives the pair workout and
            // 42.
            Analytics = new TileAddressableAnalyticsData("workout", data.Id.ToString());
        }
    }
}
