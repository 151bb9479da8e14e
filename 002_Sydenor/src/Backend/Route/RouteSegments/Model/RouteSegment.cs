/*
 * Builds a read-only segment model from its contract data, wrapping each effort in its own model,
 * and places a lap distance before, on or past the segment.
 */
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Route.RouteSegments.Model
{
    /// <summary>
    /// A timed part of a route, between two lap distances (m), with the efforts to race on it.
    /// </summary>
    public class RouteSegment
    {
        public RouteSegment(RouteSegmentInfoContractData data)
        {
            Id = data.Id;
            Name = data.Name;
            Type = data.Type;
            ClimbCategory = data.ClimbCategory;
            StartPointDistanceMeters = data.StartPointDistanceMeters;
            EndPointDistanceMeters = data.EndPointDistanceMeters;
            // A reported distance of 0 or less is replaced by the span between the two points; for
            // example, a start of 1200 and an end of 1750 give 550.
            DistanceMeters = data.DistanceMeters > 0 ? data.DistanceMeters : EndPointDistanceMeters - StartPointDistanceMeters;
            ElevationMeters = data.ElevationMeters;
            // A null effort list becomes an empty list, so Efforts can be iterated without a null
            // check.
            Efforts = data.Efforts?.Select(e => new RouteSegmentEffort(e)).ToList() ?? new List<RouteSegmentEffort>();
        }

        public string Id { get; }
        public string Name { get; }
        public RouteSegmentType Type { get; }
        public string ClimbCategory { get; }
        public double DistanceMeters { get; }
        public double ElevationMeters { get; }
        public double StartPointDistanceMeters { get; }
        public double EndPointDistanceMeters { get; }
        /// <summary>
        /// This is the only member that can be set after construction.
        /// </summary>
        public List<RouteSegmentEffort> Efforts { get; set; }

        /// <summary>-1 before the segment, 0 on it, 1 past its end.</summary>
        public int GetPosition(double lapDistance) =>
            lapDistance < StartPointDistanceMeters ? -1 : lapDistance < EndPointDistanceMeters ? 0 : 1;
    }
}
