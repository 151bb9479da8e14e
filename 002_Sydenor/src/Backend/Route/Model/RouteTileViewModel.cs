/*
 * Builds the view model for a route tile, either from an app RouteOverview or from tile contract
 * data, and gives it value equality. The two constructors copy the same display fields. They
 * differ in the recommendation id passed to the base class, in how ascent and geometry are
 * converted, and in where SegmentsCount comes from. Equals and GetHashCode compare displayed
 * values, so two tiles built from different sources can compare equal when their content matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ArApp.Bff.Model.Content.Response.Route;
using ArApp.Bff.Model.Response;
using JetBrains.Annotations;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.Common.Interfaces;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.ContentProvider.Model;
using PeldaRia.Analytics;
using PeldaRia.Utils;
using Sydenor.Backend.Utils;
using Enumerable = System.Linq.Enumerable;

// ReSharper disable once CheckNamespace
namespace Sydenor.Backend.Route.Model
{
    public sealed class RouteTileViewModel : BaseTileViewModel, IEquatable<RouteTileViewModel>
    {
        public int RouteId { get; }
        [CanBeNull]
        public bool? ChallengeTaskCompleted { get; } 
        public string Name { get; }
        public double DistanceMeters { get; }
        public int AscendedMeters { get; }
        public int CoinsForCompletion { get; }
        public int OnlineRidersCount { get; }
        public IReadOnlyList<RouteGeometryPointData> SimplifiedGeometryPoints { get; }
        public string Thumbnail { get; }
        public double Rating { get; }
        public TimeSpan EstimatedTime { get; }
        public int SegmentsCount { get; }
        public IReadOnlyList<string> Flags { get; }
        public float UserProgress { get; }
        public PartnerViewModel Partner { get; }
        public bool IsOfficialContent { get; }
        public bool ShowDetailedVideoInfo { get; }
        public RouteAccessibility Accessibility { get; }

        /// <summary>
        /// Both constructors tag analytics as "route", with the route id as text.
        /// </summary>
        public override IAddressableViewAnalyticsData Analytics { get; }

        /// <summary>
        /// The base call runs before the null check, hence container?.RecommendationId. A null
        /// container still reaches the base with a null id and then throws ArgumentNullException.
        /// </summary>
        public RouteTileViewModel(
            RouteOverview container, 
            bool? challengeTaskCompleted = null,
            [CanBeNull] string captionTag = null,
            bool showDetailedVideoInfo = false) : base(container?.RecommendationId, captionTag)
        {
            if (container == null)
            {
                throw new ArgumentNullException(
                $"{nameof(RouteTileViewModel)} cannot be created because container is null.");
            }

            RouteId = container.Id;
            Name = container.Name;
            DistanceMeters = container.DistanceMeters;
            AscendedMeters = container.AscendedMeters;
            CoinsForCompletion = container.CoinsForCompletion;
            OnlineRidersCount = container.OnlineRidersCount;
            SimplifiedGeometryPoints = container.SimplifiedGeometryPoints;
            // Missing thumbnails, or a medium URL that is relative or malformed, leave no thumbnail.
            Thumbnail = container.Thumbnails?.Medium?.ToString();
            Rating = container.Rating;
            EstimatedTime = container.EstimatedTime;
            // Tiles built from an overview always have SegmentsCount 0; only the contract
            // constructor sets a real count.
            SegmentsCount = 0;
            Flags = container.Flags;
            UserProgress = container.UserProgress;
            ChallengeTaskCompleted = challengeTaskCompleted;
            // Partner stays null when the source has none; otherwise it is wrapped in a new
            // PartnerViewModel.
            Partner = container.Partner is null
                ? null 
                : new PartnerViewModel(container.Partner);
            IsOfficialContent = container.IsOfficialContent;
            ShowDetailedVideoInfo = showDetailedVideoInfo;
            Analytics = new TileAddressableAnalyticsData("route", this.RouteId.ToString());
            Accessibility = container.Accessibility;
        }
        
        /// <summary>
        /// No recommendation id exists on this path, so the base receives an empty string.
        /// data?.CaptionTag is null-conditional because the null check runs after the base call.
        /// </summary>
        public RouteTileViewModel(RouteTileViewModelContractData data)
            : base(string.Empty, data?.CaptionTag)
        {
            if (data is null)
            {
                throw new ArgumentNullException(
                    nameof(data),
                    "Contract data cannot be null.");
            }
            
            RouteId = data.RouteId;
            Name = data.Name;
            DistanceMeters = data.DistanceMeters;
            // Math.Round uses banker's rounding by default: 12.5 becomes 12, 13.5 becomes 14 and
            // 12.6 becomes 13.
            AscendedMeters = (int)Math.Round(data.AscendedMeters);
            CoinsForCompletion = data.CoinsForCompletion;
            OnlineRidersCount = data.OnlineRidersCount;
            // Null or empty input gives a new empty mutable List. Other input is copied into new
            // point objects inside a ReadOnlyCollection, so later changes to the contract points
            // do not reach the tile.
            SimplifiedGeometryPoints = data.SimplifiedGeometryPoints.IsNullOrEmpty()
                ? new List<RouteGeometryPointData>()
                : new ReadOnlyCollection<RouteGeometryPointData>(
                    Enumerable.ToList(Enumerable.Select(data.SimplifiedGeometryPoints,
                        p => new RouteGeometryPointData
                        {
                            Latitude = p.Latitude,
                            Longitude = p.Longitude,
                            Distance = p.Distance,
                            Altitude = p.Altitude
                        })));
            
            Thumbnail = data.Thumbnail;
            Rating = data.Rating;
            EstimatedTime = data.EstimatedTime;
            SegmentsCount = data.SegmentsCount;
            Flags = data.Flags;
            UserProgress = data.UserProgress;
            ChallengeTaskCompleted = data.ChallengeTaskCompleted;
            Partner = data.Partner is null
                ? null
                : new PartnerViewModel(data.Partner);
            IsOfficialContent = data.IsOfficialContent;
            ShowDetailedVideoInfo = data.ShowDetailedVideoInfo;
            Analytics = new TileAddressableAnalyticsData("route", this.RouteId.ToString());
            Accessibility = data.Accessibility;
        }

        /// <summary>
        /// RouteId, Partner, IsOfficialContent, ShowDetailedVideoInfo and Analytics take no part
        /// here, so tiles that differ only in those compare equal. Doubles are compared exactly.
        /// </summary>
        public bool Equals(RouteTileViewModel other)
        {
            return base.Equals(other) &&
                   ChallengeTaskCompleted == other.ChallengeTaskCompleted &&
                   Name == other.Name &&
                   DistanceMeters == other.DistanceMeters &&
                   AscendedMeters == other.AscendedMeters &&
                   CoinsForCompletion == other.CoinsForCompletion &&
                   OnlineRidersCount == other.OnlineRidersCount &&
                   SimplifiedGeometryPoints.NullableSequenceEqual(other.SimplifiedGeometryPoints) &&
                   Thumbnail == other.Thumbnail &&
                   Rating == other.Rating &&
                   EstimatedTime.Equals(other.EstimatedTime) &&
                   SegmentsCount == other.SegmentsCount &&
                   Flags.NullableSequenceEqual(other.Flags) &&
                   UserProgress == other.UserProgress &&
                   Accessibility == other.Accessibility;
        }

        /// <summary>
        /// Null gives false and the same reference gives true; otherwise the runtime types must
        /// match exactly before the typed comparison runs.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((RouteTileViewModel)obj);
        }

        /// <summary>
        /// The hash uses only fields that Equals also compares, so equal tiles hash alike. Any
        /// field added to the hash must be added to Equals too.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(base.GetHashCode());
            hashCode.Add(ChallengeTaskCompleted);
            hashCode.Add(Name);
            hashCode.Add(DistanceMeters);
            hashCode.Add(AscendedMeters);
            hashCode.Add(CoinsForCompletion);
            hashCode.Add(OnlineRidersCount);
            // The lists are hashed by their element count, which agrees with the element-by-element
            // comparison in Equals.
            hashCode.Add(SimplifiedGeometryPoints?.Count);
            hashCode.Add(Thumbnail);
            hashCode.Add(Rating);
            hashCode.Add(EstimatedTime);
            hashCode.Add(SegmentsCount);
            hashCode.Add(Flags?.Count);
            hashCode.Add(UserProgress);
            hashCode.Add(Accessibility);
            return hashCode.ToHashCode();
        }
    }
}
