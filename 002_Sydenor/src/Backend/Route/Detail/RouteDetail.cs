/*
 * Builds the detailed view of one route from either a creator preview or a full contract payload,
 * each paired with separately parsed geometry and video points. The contract path fills every
 * field and maps nested contract data into app types, while the preview path fills only the
 * overview, AR properties, video set and point lists, leaving the id at 0. ToMultiLapRouteDetail
 * later swaps in multi-lap geometry and splits. CheckConsistency checks that overview distance,
 * geometry and video points agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Common.Interfaces;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.RouteClimbs.Model;
using Sydenor.Backend.Route.RouteSegments.Model;
using PeldaRia.Logging;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.Detail
{
    public class RouteDetail : IWithId
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        public int Id { get; }
        public RouteOverview RouteOverview { get; private set; }
        public int RatingsCount { get; }
        public RouteArPropertiesData ArProperties { get; }
        public RouteSupportedOptionsData SupportedOptions { get; }
        public IReadOnlyList<RouteVideoSetData> VideoSet { get; }
        public IReadOnlyList<RouteSplitData> Splits { get; private set;}
        public TimeSpan PersonalRecord { get; }
        public IReadOnlyList<RouteGeometryPointData> Geometry { get; private set; }
        public IReadOnlyList<RouteVideoPointData> VideoPoints { get; }
        public bool IsFavourite { get; }
        /// <summary>
        /// Average and maximum slope; the preview path has none.
        /// </summary>
        public RouteSlopeContractData Slope { get; }
        /// <summary>
        /// A null VideoSet makes the lifted comparison false, so a route with no video set reports
        /// no video.
        /// </summary>
        public bool HasVideo => VideoSet?.Count > 0;

        /// <summary>
        /// This is false if ArProperties is null, which is possible on the preview path when the
        /// container has none.
        /// </summary>
        public bool IsAr => !string.IsNullOrEmpty(ArProperties?.ArFileUrl);

        /// <summary>
        /// Null means no rating was recorded; any value, including 0, makes
        /// WasAlreadyRatedByCurrentUser true.
        /// </summary>
        private int? UserRouteRating { get; }
        
        public List<RouteSegment> RouteSegments { get; }
        public bool IsVideoRoute { get; }

        public List<RouteClimb> RouteClimbs { get; }

        /// <summary>
        /// On the preview path geometryVideoPointsData must not be null, and Splits,
        /// SupportedOptions, RouteSegments and RouteClimbs stay null, so callers must null-check
        /// them for preview routes.
        /// </summary>
        public RouteDetail(RouteCreatorPreviewData container, RouteGeometryVideoPointsData geometryVideoPointsData)
        {
            if (container == null)
            {
                throw new ArgumentNullException(
                    $"{nameof(RouteDetail)} cannot be created because container is null.");
            }

            RouteOverview = new RouteOverview(container);
            ArProperties = container.ArProperties;
            VideoSet = container.VideoSet;
            Geometry = geometryVideoPointsData.Geometry;
            VideoPoints = geometryVideoPointsData.VideoPoints;
            // Every preview counts as a video route, whatever the container holds.
            IsVideoRoute = true;
        }

        public RouteDetail(RouteDetailContractData container, RouteGeometryVideoPointsData geometryVideoPointsData)
        {
            if (container is null)
            {
                throw new ArgumentNullException(
                    $"{nameof(RouteDetail)} cannot be created because container is null.");
            }

            RouteOverview = new RouteOverview(container);
            
            Id = RouteOverview.Id;
            RatingsCount = container.RatingsCount;
            // Unlike the preview path, ArProperties is never null here: a missing contract value
            // maps to version -1 with no URL, which makes IsAr false.
            ArProperties = MapArProperties(container.ArProperties);
            SupportedOptions = MapRouteSupportedOptions(container.SupportedOptions);
            VideoSet = MapRouteVideoSet(container.VideoSet);
            // Splits start empty and are replaced only through ToMultiLapRouteDetail.
            Splits = Array.Empty<RouteSplitData>();
            PersonalRecord = container.PersonalRecord;
            Geometry = geometryVideoPointsData.Geometry;
            VideoPoints = geometryVideoPointsData.VideoPoints;
            IsFavourite = container.IsFavourite;
            Slope = container.Slope;
            UserRouteRating = container.UserRouteRating;

            // Missing segment or climb lists become empty lists, so these properties are never
            // null on this path.
            RouteSegments = container.Segments?.Select(s => new RouteSegment(s)).ToList() ?? new List<RouteSegment>();

            IsVideoRoute = container.IsVideoRoute;

            RouteClimbs = container.Climbs?.Select(c => new RouteClimb(c)).ToList() ?? new List<RouteClimb>();
        }

        public bool WasAlreadyRatedByCurrentUser => UserRouteRating.HasValue;

        /// <summary>
        /// Mutates and returns the detail argument, not this instance. The overview must be
        /// replaced first, because the last split then takes its new DistanceMeters. splits must
        /// hold at least one entry, since Last throws on an empty list.
        /// </summary>
        public RouteDetail ToMultiLapRouteDetail(RouteDetail detail, int lapCount, IReadOnlyList<RouteGeometryPointData> geometry, IReadOnlyList<RouteSplitData> splits)
        {
            detail.RouteOverview = detail.RouteOverview.ToMultiLapRouteOverview(detail.RouteOverview, lapCount);
            splits.Last().DistanceMeters = detail.RouteOverview.DistanceMeters;
            detail.Geometry = geometry;
            detail.Splits = splits;
            return detail;
        }

        /// <summary>
        /// Returns false when the overview or points are missing, and logs each mismatch it finds.
        /// A distance mismatch alone does not stop the video checks; it only makes the final result
        /// false.
        /// </summary>
        public bool CheckConsistency()
        {
            if (RouteOverview == null)
            {
                Log.Error("Route consistency check - Route overview is null [Route: {Route}]", Id);
                return false;
            }

            if (Geometry == null || Geometry.Count < 2)
            {
                Log.Error("Route consistency check - geometry points issue [Route: {Route}, Geo: {Geometry}]", Id, Geometry);
                return false;
            }
            
            var routeDistanceMeters = RouteOverview.DistanceMeters;
            var geometryDistanceMeters = Geometry.Last().Distance;
            // The tolerance is 0.01: an overview distance of 12000.0 with a last geometry distance
            // of 12000.004 passes, while 12000.02 fails.
            var isDistanceOk = Math.Abs(routeDistanceMeters - geometryDistanceMeters) < 0.01;
            if (!isDistanceOk)
            {
                Log.Error("Route consistency check - distance and geometry mismatch [Route: {Route}, Distance: {Distance}, LastPoint: {LastPoint}]", Id, routeDistanceMeters, geometryDistanceMeters);
            }

            // Routes without video are judged on distance alone.
            if (!HasVideo)
            {
                return isDistanceOk;
            }
 
            if (VideoPoints == null || VideoPoints.Count < 2)
            {
                Log.Error("Route consistency check - video points issue [Route: {Route}, Video: {Video}]", Id, VideoPoints);
                return false;
            }
            
            var videoDistanceMeters = VideoPoints.Last().Distance;
            bool isVideoPointOk;
            // AR routes need the last video point within 0.01 of the route distance. Other routes
            // only need it not to pass the end, so a video ending at 11950 on a 12000 route
            // passes.
            if (IsAr)
            {
                isVideoPointOk = Math.Abs(routeDistanceMeters - videoDistanceMeters) < 0.01;
                if (!isVideoPointOk)
                {
                    Log.Error("Route consistency check - AR distance and video points mismatch [Route: {Route}, Distance: {Distance}, LastPoint: {LastPoint}]", Id, routeDistanceMeters, videoDistanceMeters);
                }

                return (isDistanceOk && isVideoPointOk);
            }

            isVideoPointOk = videoDistanceMeters <= routeDistanceMeters;
            if (!isVideoPointOk)
            {
                Log.Error("Route consistency check - Non AR distance and video points check failure [Route: {Route}, Distance: {Distance}, LastPoint: {LastPoint}]", Id, routeDistanceMeters, videoDistanceMeters);
            }
            return (isDistanceOk && isVideoPointOk);
        }

        /// <summary>
        /// Copies each contract entry, in order, into a read-only list. An empty input yields an
        /// empty list and HasVideo false; a null input makes Select throw.
        /// </summary>
        private static IReadOnlyList<RouteVideoSetData> MapRouteVideoSet(
            IEnumerable<RouteVideoSetContractData> data)
            => data.Select(
                    set => new RouteVideoSetData
                    {
                        Url = set.Url,
                        IsOpticalFlow = set.IsOpticalFlow,
                        Quality = set.Quality,
                        SizeBytes = set.SizeBytes,
                    })
                .ToList()
                .AsReadOnly();

        private static RouteArPropertiesData MapArProperties(RouteArPropertiesContractData data)
            => new()
            {
                ArVersion = data?.ArVersion ?? -1,
                ArFileUrl = data?.ArFileUrl,
            };

        /// <summary>
        /// A contract with no supported options throws NullReferenceException here.
        /// </summary>
        private static RouteSupportedOptionsData MapRouteSupportedOptions(RouteSupportedOptionsContractData data)
            => new()
            {
                MultiLap = data.MultiLap,
                Panorama = data.Panorama,
            };
    }
}
