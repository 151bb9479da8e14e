/*
 * Records one rider's result on a segment and compares it with reference times. Time is the active
 * segment's elapsed time, or NaN when there is no active segment, and NaN marks the result
 * invalid. The best and personal-record times come from the segment's effort list, while the
 * expected leaderboard position is set later. These feed the accomplishment flags, and CompareTo
 * sorts results so that valid times come first.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using System;
using System.Linq;

namespace Sydenor.Backend.Training.Route.RouteSegments
{
    public class RouteSegmentResult : IComparable<RouteSegmentResult>
    {
        public RouteSegment Segment { get; }
        public double Time { get; }
        public string Username { get; }

        public string ProfileImageUrl { get; }
        public double TimePr { get; }
        public double TimeBest { get; }
        public UserGender RiderGender { get; }
        public RouteSegmentExpectedResult ExpectedResult { get; private set; }

        public RouteSegmentResult(RouteSegment segment, ActiveRouteSegment activeSegment, IRouteRider routeRider)
        {
            Segment = segment;
            Time = activeSegment?.SegmentTime ?? double.NaN;
            Username = routeRider.Username;
            ProfileImageUrl = routeRider.AvatarUrl;
            RiderGender = routeRider.Gender;


            // The first effort of type Overall or High in list order supplies the best time. A
            // missing effort or a zero time leaves TimeBest at 0.
            RouteSegmentEffort efforts = segment.Efforts.FirstOrDefault(e => e.Type == RouteSegmentEffortType.Overall || e.Type == RouteSegmentEffortType.High);

            if (efforts != null && efforts.TimeInSeconds != 0)
                TimeBest = efforts.TimeInSeconds;

            // The FriendsHigh effort supplies TimePr, with the same rule that missing or zero
            // leaves it at 0.
            RouteSegmentEffort personalEfforts = segment.Efforts.FirstOrDefault(e => e.Type == RouteSegmentEffortType.FriendsHigh);

            if (personalEfforts != null && personalEfforts.TimeInSeconds != 0)
                TimePr = personalEfforts.TimeInSeconds;
        }

        public void SetNewExpectedResult(RouteSegmentExpectedResult expectedResult) => ExpectedResult = expectedResult;

        /// <summary>
        /// When no PR or best was found the reference stays 0, so a positive Time never counts as
        /// beating it. A NaN Time also compares false here.
        /// </summary>
        public bool OvercomePr => Time - TimePr < 0;
        public bool OvercomeBest => Time - TimeBest < 0;
        /// <summary>
        /// Only positions 1 to 10 count, and a null ExpectedResult fails the pattern.
        /// </summary>
        public bool InTop10 => ExpectedResult is { Position: > 0 and <= 10 };

        public bool HasNewAccomplishment => OvercomePr || OvercomeBest || InTop10;

        public bool IsValid => !double.IsNaN(Time);

        /// <summary>
        /// Orders valid times ascending and places NaN results after every valid one, so 95 s sorts
        /// before 120 s, which sorts before NaN. A null other ranks like a NaN result.
        /// </summary>
        public int CompareTo(RouteSegmentResult other)
        {
            if(double.IsNaN(Time) && (other == null || double.IsNaN(other.Time)))
                return 0;

            if (double.IsNaN(Time))
                return 1;

            if (other == null || double.IsNaN(other.Time))
                return -1;

            return Time.CompareTo(other.Time);
        }
    }
}
