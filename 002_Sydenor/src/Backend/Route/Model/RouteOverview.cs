/*
 * Builds a list-level summary of a route from either a full route contract or a creator preview.
 * It turns raw contract values into typed ones: seconds become a TimeSpan, thumbnail strings
 * become URIs and geometry contracts become point data. LastPosition is the one value callers may
 * set later, and UserProgress and Completion derive from it against DistanceMeters.
 * ToMultiLapRouteOverview scales distance and ascent for laps. Equality and hashing cover a subset
 * of the fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ArApp.Bff.Model;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Common.Interfaces;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Route.Model
{
	public class RouteOverview : IWithId, IWithRecommendationId, IEquatable<RouteOverview>
	{
		public int Id { get; }

		public string Name { get; }

		public double DistanceMeters { get; private set; }

		/// <summary>
		/// Stays 0 unless ToMultiLapRouteOverview has copied the single-lap distance here.
		/// </summary>
		public double LapDistanceMeters { get; private set; }

		public int AscendedMeters { get; private set; }

		public int CoinsForCompletion { get; }

		public int OnlineRidersCount { get; }

		public IReadOnlyList<RouteGeometryPointData> SimplifiedGeometryPoints { get; }

		public RouteThumbnails Thumbnails { get; }

		public double Rating { get; }

		public TimeSpan EstimatedTime { get; }

		public IReadOnlyList<string> Flags { get; }

		/// <summary>
		/// An AR route carries the "ar" flag, as the route tiles read it.
		/// </summary>
		public bool IsAr => Flags?.Contains("ar") == true;

		public string CountryCodeIso { get; }

		public PartnerContractData Partner { get; }

		/// <summary>
		/// Settable after construction; changing it also changes UserProgress, Completion, equality
		/// and the hash code.
		/// </summary>
		public double LastPosition { get; set; }

		public string RecommendationId { get; }

		/// <summary>
		/// Fraction of the route ridden, clamped to 0–1: for example, LastPosition 2500 over
		/// DistanceMeters 10000 gives 0.25, and a position of 12000 clamps to 1.
		/// </summary>
		public float UserProgress => Mathf.Clamp01((float)(LastPosition / DistanceMeters));

		public bool IsOfficialContent { get; }

		public RouteAccessibility Accessibility { get; }

		public int StravaSegmentsCount { get; }

		/// <summary>
		/// The video's height in pixels (1080 is HD).
		/// </summary>
		public int VideoQuality { get; }

		public RouteCompletion Completion
		{
			get
			{
				// A zero or negative position counts as not started, so this check must come
				// before the distance comparison.
				if (LastPosition <= 0.0)
				{
					return RouteCompletion.NotRidden;
				}
				// Reaching or passing the full distance counts as completed; for example, 10000 of
				// 10000 metres is Completed and 9999 is InProgress.
				if (DistanceMeters <= LastPosition)
				{
					return RouteCompletion.Completed;
				}
				return RouteCompletion.InProgress;
			}
		}

		public RouteOverview(RouteCreatorPreviewData container)
		{
			if (container == null)
			{
				throw new ArgumentNullException("RouteOverview cannot be created because container is null.");
			}
			// Only name, distance and ascent are set from a preview; Id stays 0 and Thumbnails,
			// Flags and the geometry list stay null.
			Name = container.Name;
			DistanceMeters = container.DistanceMeters;
			// The cast truncates toward zero, so 123.9 metres of ascent becomes 123.
			AscendedMeters = (int)container.AscendedMeters;
		}

		public RouteOverview(RouteContractData container)
		{
			if (container == null)
			{
				throw new ArgumentNullException("RouteOverview cannot be created because container is null.");
			}
			Id = container.Id;
			Name = container.Name;
			DistanceMeters = container.DistanceMeters;
			AscendedMeters = (int)container.AscendedMeters;
			CoinsForCompletion = container.CoinsForCompletion;
			OnlineRidersCount = container.OnlineRidersCount;
			// A thumbnails object is always created here, even when the contract has none; its
			// URIs are then null.
			Thumbnails = new RouteThumbnails(container.Thumbnails);
			Rating = container.Rating;
			EstimatedTime = TimeSpan.FromSeconds(container.EstimatedTimeSeconds);
			Flags = container.Flags;
			CountryCodeIso = container.CountryCodeIso;
			// Only the first partner is kept; a null or empty partner list gives null.
			Partner = container.Partners?.FirstOrDefault();
			// A null or empty contract list becomes a new empty list, so this constructor never
			// leaves the geometry null.
			SimplifiedGeometryPoints = container.SimplifiedGeometryPoints.IsNullOrEmpty() ? new List<RouteGeometryPointData>() : new ReadOnlyCollection<RouteGeometryPointData>(container.SimplifiedGeometryPoints.Select((RouteGeometryPointContractData p) => new RouteGeometryPointData
			{
				Latitude = p.Latitude,
				Longitude = p.Longitude,
				Distance = p.Distance,
				Altitude = p.Altitude
			}).ToList());
			RecommendationId = container.RecommendationId;
			LastPosition = container.LastPosition;
			IsOfficialContent = container.IsOfficialContent;
			Accessibility = container.Accessibility;
			StravaSegmentsCount = container.StravaSegmentsCount;
			VideoQuality = container.VideoQuality;
		}

		/// <summary>
		/// Mutates and returns the overview passed in, not this instance. For example, 5000 m with
		/// 3 laps gives LapDistanceMeters 5000 and DistanceMeters 15000. A second call multiplies
		/// again and overwrites the lap distance with 15000.
		/// </summary>
		public RouteOverview ToMultiLapRouteOverview(RouteOverview overview, int lapCount)
		{
			overview.LapDistanceMeters = overview.DistanceMeters;
			overview.DistanceMeters *= lapCount;
			overview.AscendedMeters *= lapCount;
			return overview;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (this == obj)
			{
				return true;
			}
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((RouteOverview)obj);
		}

		/// <summary>
		/// Two overviews that differ only in RecommendationId, Partner, IsOfficialContent,
		/// StravaSegmentsCount or VideoQuality compare equal.
		/// </summary>
		public bool Equals(RouteOverview other)
		{
			// Throws when other is null. Lists and flags are compared item by item, and
			// GetHashCode hashes only their counts.
			return Id == other.Id && Name == other.Name && DistanceMeters == other.DistanceMeters && LapDistanceMeters == other.LapDistanceMeters && AscendedMeters == other.AscendedMeters && CoinsForCompletion == other.CoinsForCompletion && OnlineRidersCount == other.OnlineRidersCount && SimplifiedGeometryPoints.NullableSequenceEqual(other.SimplifiedGeometryPoints) && EqualityComparer<RouteThumbnails>.Default.Equals(Thumbnails, other.Thumbnails) && Rating == other.Rating && EstimatedTime.Equals(other.EstimatedTime) && Flags.NullableSequenceEqual(other.Flags) && CountryCodeIso == other.CountryCodeIso && LastPosition == other.LastPosition && UserProgress == other.UserProgress && Accessibility == other.Accessibility;
		}

		/// <summary>
		/// Hashes the same fields that Equals compares, so equal overviews hash alike. Because
		/// LastPosition is settable, an overview's hash changes after that setter runs.
		/// </summary>
		public override int GetHashCode()
		{
			HashCode hashCode = default(HashCode);
			hashCode.Add(Id);
			hashCode.Add(Name);
			hashCode.Add(DistanceMeters);
			hashCode.Add(LapDistanceMeters);
			hashCode.Add(AscendedMeters);
			hashCode.Add(CoinsForCompletion);
			hashCode.Add(OnlineRidersCount);
			hashCode.Add(SimplifiedGeometryPoints?.Count ?? 0);
			hashCode.Add(Thumbnails);
			hashCode.Add(Rating);
			hashCode.Add(EstimatedTime);
			hashCode.Add(Flags?.Count ?? 0);
			hashCode.Add(CountryCodeIso);
			hashCode.Add(LastPosition);
			hashCode.Add(UserProgress);
			hashCode.Add(Accessibility);
			return hashCode.ToHashCode();
		}
	}
}
