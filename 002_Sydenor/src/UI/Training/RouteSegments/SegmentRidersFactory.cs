/*
 * Builds one ghost rider from a segment effort. It spawns the rider a random 15 to 39 m behind the
 * main rider's lap distance (the upper bound of Random.Next is exclusive) and takes stats, bike
 * properties and avatar from the effort's rider and setup.
 */
using System;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;

namespace Sydenor.UI.Training.RouteSegments
{
    public static class SegmentRidersFactory
    {
        public static SegmentRider Create(RouteSegmentEffort effort, RouteSegment segment, RouteRider realRider, IAssetInstanceManager assetInstanceManager) {
            var rnd = new Random();
            // Example: with the main rider at 1000 and a gap of 22, the rider spawns at 978. A new
            // Random is created for each rider.
            var realRiderDistanceGap = rnd.Next(15, 40);
            var settings = new SegmentRiderSettings
            {
                Segment = segment,
                Effort = effort,
                RealRiderDistanceGap = realRiderDistanceGap,
                SpawnDistance = realRider.LapDistance - realRiderDistanceGap,
                Route = realRider.Route,
                Ftp = effort.Rider.Ftp,
                Weight = effort.Rider.Weight,
                BikePhysicalModelProperties = effort.AvatarSetup.GetBikePropertiesFromSetup(assetInstanceManager),
                Gender = effort.Rider.Gender,
                AvatarSetup = effort.AvatarSetup,
                ProfileImageUrl =  effort.Rider.ProfileImageUrl
            };
            return new SegmentRider(settings);
        }
    }
}
