using System;
using ArApp.Bff.Model.Response;
using ArApp.Bff.Model.Content.Response.Workout;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using PeldaRia.Analytics;
using RouteThumbnails = Sydenor.Backend.Route.Model.RouteThumbnails;

namespace Sydenor.Backend.Workout.Model
{
    [Obsolete("Do not use the common detail view model - use the specific one instead.")]
    public sealed class WorkoutDetailViewModel : WorkoutViewModel
    {
        /// <summary>
        /// Description on the selected workout.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Created by view model.
        /// </summary>
        public CreatedByViewModel CreatedBy { get; }

        /// <summary>
        /// Intensity factor.
        /// </summary>
        public float IntensityFactor { get; }

        /// <summary>
        /// Route thumbnails aggregated in one place.
        /// </summary>
        public RouteThumbnails Thumbnails { get; }

        /// <summary>
        /// Recommended route id - used in case no route is present
        /// </summary>
        public int RouteId { get; }

        /// <summary>
        /// Recommended route detail.
        /// For workout same as route with replace Ant+ support with workout.
        /// </summary>
        public RouteDetail RecommendedRouteDetail { get; }

        /// <summary>
        /// Optional user FTP value.
        /// </summary>
        public int UserFtp { get; }

        /// <summary>
        /// User weight.
        /// </summary>
        public float UserWeight { get; }

        /// <summary>
        /// if null no challenge present
        /// in case challenge present if task on workout is in list of challenge task this is null
        /// </summary>
        public bool? ChallengeTaskCompleted { get; }

        /// <summary>
        /// Flag indicating if workout is in My collection.
        /// </summary>
        public bool IsFavourite { get; }

        public override IAddressableViewAnalyticsData Analytics { get; }

        public string RouteName { get; }
        public double RouteDistance { get; }
        public int RouteAscended { get; }

        public bool RouteCanBeChanged { get; }

        public bool IsFtpTest { get; }

        public FtpControlType FtpControl { get; }

        public WorkoutDetailViewModel(WorkoutDetail data, int userFtp, float userWeight, string recommendationId = null, bool? challengeTaskCompleted = null) : base(data, recommendationId, null, null)
        {
            // The base constructor receives data before this check runs, so a null may fail there
            // first.
            if (data == null)
                throw new ArgumentNullException("WorkoutDetailViewModel cannot be created because data is null.");

            ChallengeTaskCompleted = challengeTaskCompleted;

            Description = data.Description;
            CreatedBy = data.CreatedBy != null ? new CreatedByViewModel(data.CreatedBy) : null;
            // Like the distance and ascent lines below, this null-checks RouteOverview,
            // so a route detail without an overview yields null here.
            Thumbnails = data.RecommendedRouteDetail?.RouteOverview?.Thumbnails;
            IntensityFactor = (float)data.IntensityFactor;
            // Uses -1 when there is no recommended route. The default route set by the detail
            // constructor usually fills this, but a detail from the copy constructor can still
            // carry null.
            RouteId = data.RecommendedRouteDetail?.Id ?? -1;
            IsFavourite = data.IsFavourite;
            RouteCanBeChanged = data.RouteCanBeChanged;
            IsFtpTest = data.IsFtpTest;
            RecommendedRouteDetail = data.RecommendedRouteDetail;

            // The analytics tile id is the workout id as a decimal string, for example "42".
            Analytics = new TileAddressableAnalyticsData("workout", data.Id.ToString());

            // A ramp test gets no FTP control, a 20-minute FTP test gets the test FTP control, and
            // every other type, including unknown ones, gets the user's FTP control.
            FtpControl = data.WorkoutType switch
            {
                WorkoutType.RampTest => FtpControlType.None,
                WorkoutType.FtpTest20Minutes => FtpControlType.TestFtp,
                _ => FtpControlType.UserFtp
            };
            UserFtp = userFtp;
            UserWeight = userWeight;

            RouteName = data.RecommendedRouteDetail?.RouteOverview?.Name;
            RouteDistance = data.RecommendedRouteDetail?.RouteOverview?.DistanceMeters ?? 0;
            RouteAscended = data.RecommendedRouteDetail?.RouteOverview?.AscendedMeters ?? 0;
        }

        public enum FtpControlType
        {
            None,
            UserFtp,
            TestFtp
        }
    }
}
