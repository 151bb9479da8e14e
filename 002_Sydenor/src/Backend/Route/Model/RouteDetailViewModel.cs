/*
 * Flattens a route detail and its nested overview into one immutable content item with an id. The
 * constructor reads each value once and turns time spans into whole seconds. Equals compares the
 * route fields, including lists element by element, and GetHashCode mixes the same scalar fields
 * with list lengths. Tags and thumbnails take no part in equality or hashing.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Common.Interfaces;
using Sydenor.Backend.ContentProvider.Enums;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Route.Model
{
    public sealed class RouteDetailViewModel : BaseContentData, IWithId, IEquatable<RouteDetailViewModel>
    {
        /// <summary>
        /// Id and RouteId both hold the container's id; Equals compares only RouteId.
        /// </summary>
        public int Id { get; }
        public int RouteId { get; }
        public IReadOnlyList<RouteGeometryPointData> Geometry { get; }
        public int PersonalRecordSeconds { get; }
        public double AvgPercent { get; }
        public double MaxPercent { get; }
        public bool HasVideo { get; }
        public bool IsAr { get; }
        public IReadOnlyList<RouteVideoSetData> VideoSet { get; }
        public bool IsFavourite { get; }
        public string Description { get; }

        public string Name { get; }
        public double DistanceMeters { get; }
        public int AscendedMeters { get; }

        /// <summary>
        /// Derived from RouteId in the constructor, so it names the route rather than the instance.
        /// </summary>
        public override string ContentId { get; }
        public override ContentDataType DataType { get; }
        public int CoinsForCompletion { get; }
        public float UserProgress { get; }
        public int EstimatedTimeSeconds { get; }
        public string CountryCodeIso { get; }

        public double Rating { get; }
        public int OnlineRidersCount { get; }

        /// <summary>
        /// Copied from the overview's flags; neither Equals nor GetHashCode looks at it.
        /// </summary>
        public IReadOnlyList<string> Tags { get; }

        /// <summary>
        /// Left out of Equals and GetHashCode, so items that differ only in thumbnails compare
        /// equal.
        /// </summary>
        public RouteThumbnails Thumbnails { get; }


        /// <summary>
        /// recommendationId goes to the base class unchanged and is null when omitted.
        /// </summary>
        public RouteDetailViewModel(RouteDetail container, string recommendationId = default) : base(recommendationId)
        {
            if (container == null)
            {
                throw new ArgumentNullException($"{nameof(RouteDetailViewModel)} cannot be created because {nameof(container)} is null.");
            }

            // RouteOverview is read without a null check, so callers must pass a container that
            // has one.
            var overview = container.RouteOverview;
            Id = container.Id;
            RouteId = container.Id;
            Geometry = container.Geometry;
            // The cast truncates: a record of 3725.9 s is stored as 3725, and EstimatedTimeSeconds
            // is cut the same way.
            PersonalRecordSeconds = (int)container.PersonalRecord.TotalSeconds;
            AvgPercent = container.Slope.AvgPercent;
            MaxPercent = container.Slope.MaxPercent;
            HasVideo = container.HasVideo;
            IsAr = container.IsAr;
            VideoSet = container.VideoSet;
            IsFavourite = container.IsFavourite;
            // The route data carries no description, so Description stays null.
            Name = overview.Name;
            DistanceMeters = overview.DistanceMeters;
            AscendedMeters = overview.AscendedMeters;
            CoinsForCompletion = overview.CoinsForCompletion;
            UserProgress = overview.UserProgress;
            EstimatedTimeSeconds = (int)overview.EstimatedTime.TotalSeconds;
            CountryCodeIso = overview.CountryCodeIso;
            Rating = overview.Rating;
            OnlineRidersCount = overview.OnlineRidersCount;
            Tags = overview.Flags;
            Thumbnails = overview.Thumbnails;

            // E.g. RouteId 42 gives "RouteDetailViewModel-42".
            ContentId = $"{nameof(RouteDetailViewModel)}-{RouteId}";
            DataType = ContentDataType.RouteDetail;
        }

        /// <summary>
        /// Checks the base part first, then each route field; Id, ContentId and DataType need no
        /// check, since they are fixed by RouteId or constant.
        /// </summary>
        public bool Equals(RouteDetailViewModel other)
        {
            if (!base.Equals(other))
                return false;

            // Floating values use Equals rather than ==, so NaN matches NaN instead of failing the
            // comparison.
            return RouteId == other.RouteId
                   && Geometry.NullableSequenceEqual(other.Geometry)
                   && PersonalRecordSeconds == other.PersonalRecordSeconds
                   && AvgPercent.Equals(other.AvgPercent)
                   && MaxPercent.Equals(other.MaxPercent)
                   && HasVideo == other.HasVideo
                   && IsAr == other.IsAr
                   && VideoSet.NullableSequenceEqual(other.VideoSet)
                   && IsFavourite == other.IsFavourite
                   && Description == other.Description
                   && Name == other.Name
                   && DistanceMeters.Equals(other.DistanceMeters)
                   && AscendedMeters == other.AscendedMeters
                   && CoinsForCompletion == other.CoinsForCompletion
                   && UserProgress.Equals(other.UserProgress)
                   && EstimatedTimeSeconds == other.EstimatedTimeSeconds
                   && CountryCodeIso == other.CountryCodeIso
                   && Rating.Equals(other.Rating)
                   && OnlineRidersCount == other.OnlineRidersCount;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check runs before the cast, so the cast cannot fail.
            return obj.GetType() == GetType() && Equals((RouteDetailViewModel) obj);
        }

        /// <summary>
        /// Every field compared in Equals is added here, lists through their length; ContentId adds
        /// nothing new, since it follows from RouteId. System.HashCode seeds per process, so codes
        /// must not be stored.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(base.GetHashCode());
            hashCode.Add(RouteId);
            // Lists contribute only their length, which stays consistent with element-wise equality.
            hashCode.Add(Geometry?.Count ?? 0);
            hashCode.Add(PersonalRecordSeconds);
            hashCode.Add(AvgPercent);
            hashCode.Add(MaxPercent);
            hashCode.Add(HasVideo);
            hashCode.Add(IsAr);
            hashCode.Add(VideoSet?.Count ?? 0);
            hashCode.Add(IsFavourite);
            hashCode.Add(Description);
            hashCode.Add(Name);
            hashCode.Add(DistanceMeters);
            hashCode.Add(AscendedMeters);
            hashCode.Add(ContentId);
            hashCode.Add(CoinsForCompletion);
            hashCode.Add(UserProgress);
            hashCode.Add(EstimatedTimeSeconds);
            hashCode.Add(CountryCodeIso);
            // Tags Not Supported
            hashCode.Add(Rating);
            hashCode.Add(OnlineRidersCount);
            return hashCode.ToHashCode();
        }
    }
}
