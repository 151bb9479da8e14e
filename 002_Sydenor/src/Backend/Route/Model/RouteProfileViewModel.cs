/*
 * Builds the data for a route's elevation profile from its contract. Geometry goes through
 * RouteConvertor, and segment and climb contracts each wrap into their own model types. The
 * constructor throws on null data.
 */
using PeldaRia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ArApp.Bff.Model.Content.Response.Route;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.Api;
using Sydenor.Backend.Route.RouteClimbs.Model;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Route.Model
{
	public class RouteProfileViewModel : IContentData
	{
		public IReadOnlyList<RouteGeometryPointData> Geometry { get; }

		public double AscendedMeters { get; }

		public float UserProgress { get; }

		public int RouteId { get; }

		public string GeometryJsonUrl { get; }

		public List<RouteSegment> RouteSegments { get; }

		public List<RouteClimb> RouteClimbs { get; }

		public RouteProfileViewModel(RouteProfileViewModelContractData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", "Contract data cannot be null.");
			}
			RouteId = data.RouteId;
			AscendedMeters = data.AscendedMeters;
			UserProgress = data.UserProgress;
			GeometryJsonUrl = data.GeometryJsonUrl;
			// Materialised into a list once here, so readers do not re-run the conversion.
			Geometry = RouteConvertor.ToRouteGeometryPointData(data.Geometry).ToList();
			IReadOnlyList<RouteSegmentInfoContractData> segments = data.Segments;
			// A missing segment list becomes an empty list rather than null, so consumers can
			// iterate RouteSegments without a null check.
			RouteSegments = segments?.Select((RouteSegmentInfoContractData s) => new RouteSegment(s)).ToList() ?? new List<RouteSegment>();
			IReadOnlyList<RouteClimbContractData> climbs = data.Climbs;
			// Climbs follow the same rule: null in the contract gives an empty list.
			RouteClimbs = climbs?.Select((RouteClimbContractData c) => new RouteClimb(c)).ToList() ?? new List<RouteClimb>();
		}
	}
}
