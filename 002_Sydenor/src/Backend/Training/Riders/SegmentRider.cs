using System;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Training.Riders.Settings;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// Races the user on a route segment at the pace of a recorded effort. While the user
    /// approaches, its controller moves it (SetDistance); once the segment starts it covers the
    /// segment's length in the effort's time, counted from TotalTimeAtSegmentStart, and keeps that
    /// pace after the finish until it is terminated.
    /// </summary>
    public class SegmentRider : ArtificialRouteRider
    {
        private readonly double segmentLength;
        private readonly double effortTime;
        private double startRouteDistance = double.NaN;

        public SegmentRider(SegmentRiderSettings settings) : base(settings)
        {
            SegmentId = settings.Segment.Id;
            SegmentType = settings.Segment.Type;
            EffortType = settings.Effort.Type;
            RealRiderInitialGap = settings.RealRiderDistanceGap;
            Username = settings.Effort.Rider.Username;
            AvatarUrl = settings.ProfileImageUrl;
            Gender = settings.Gender;
            Ftp = settings.Ftp;
            segmentLength = settings.Segment.DistanceMeters;
            effortTime = settings.Effort.TimeInSeconds;
            RouteDistance = Math.Max(0, settings.SpawnDistance);
        }

        public string SegmentId { get; }
        public RouteSegmentType SegmentType { get; }
        public RouteSegmentEffortType EffortType { get; }
        public double RealRiderInitialGap { get; }
        public bool ControlledBySegment { get; set; }
        public double TotalTimeAtSegmentStart { get; set; }
        public double TotalTime { get; set; }
        public bool ShouldBeTerminated { get; private set; }
        public override string NameShort => Username;
        public override string NameLong => Username;

        public bool IsAtSegmentFinish => !double.IsNaN(startRouteDistance) && RouteDistance - startRouteDistance >= segmentLength;

        /// <summary>The effort's mean speed (m/s) over the segment.</summary>
        public double SegmentSpeed => effortTime > 0 ? segmentLength / effortTime : 0;

        public void SetDistance(double routeDistance) => RouteDistance = routeDistance;

        public void Terminate() => ShouldBeTerminated = true;

        protected override void Move(double deltaTrainingTime)
        {
            if (!ControlledBySegment)
            {
                return;
            }
            if (double.IsNaN(startRouteDistance))
            {
                startRouteDistance = RouteDistance;
            }
            Speed = SegmentSpeed;
            RouteDistance = startRouteDistance + SegmentSpeed * Math.Max(0, TotalTime - TotalTimeAtSegmentStart);
        }
    }
}
