/*
 * Summary model for free route rides. It adds fly-by riders and route segments to the base summary
 * and prorates the coins earned.
 */
using System.Collections.Generic;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.Career.Levels;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class RouteActivitySummaryViewModel : ActivitySummaryViewModel
    {
        public ActivitySummaryFlyByRidersViewModel FlyByRiders { get; }
        public ActivitySummaryRouteSegmentsViewModel RouteSegments { get; }

        public RouteActivitySummaryViewModel(ITrainingActivity activity, 
            IEnumerable<CareerTrainingSession> sessions, 
            RouteDetail route,
            ActivitySummaryRouteSegmentsViewModel routeSegments,
            List<PersonalRecordItem> personalRecords,
            IReadOnlyList<CareerLevelData> careerLevels) 
            : base(activity, sessions, route, personalRecords)
        {
            // Coins are always prorated by distance here, with no finish check: reward divided by
            // route length, times distance ridden, truncated. For example, 50 coins on a 10,000 m
            // route with 12,000 m ridden gives 60.
            EarnedCoins = (int)(route.RouteOverview.CoinsForCompletion / route.RouteOverview.DistanceMeters * activity.ElapsedDistanceInMeters);
            FlyByRiders = new ActivitySummaryFlyByRidersViewModel(activity, careerLevels);
            RouteSegments = routeSegments;
        }
    }
}
