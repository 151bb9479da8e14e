/*
 * Summary model for event rides. It adds route segments, fly-by riders, an event leaderboard and
 * the event itself to the base summary, and sets the coins earned. The leaderboard and the fly-by
 * riders are each offered for only one event type, through the two Has flags.
 */
using System.Collections.Generic;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.PersonalRecords.Model;
using Sydenor.Backend.Route.Detail;
using ArApp.Bff.Model.Response;
using EventType = Sydenor.Backend.Event.Model.EventType;

namespace Sydenor.Backend.Activity.Summary.Model
{
    public class EventActivitySummaryViewModel : ActivitySummaryViewModel
    {
        public ActivitySummaryRouteSegmentsViewModel RouteSegments { get; }
        public ActivitySummaryFlyByRidersViewModel FlyByRiders { get; }
        public ActivitySummaryEventLeaderboardViewModel Leaderboard { get; }
        public EventDetail Event { get; }

        public EventActivitySummaryViewModel(
            ITrainingActivity activity, 
            IEnumerable<CareerTrainingSession> sessions, 
            RouteDetail route, 
            EventDetail eventDetail,
            ActivitySummaryRouteSegmentsViewModel routeSegments,
            IReadOnlyList<PersonalRecordItem> personalRecords,
            IReadOnlyList<CareerLevelData> careerLevels,
            IReadOnlyList<UserSplitResultContractData> eventSplitsResults)
            : base(activity, sessions, route, personalRecords, eventDetail)
        {
            // A finished ride earns the event's full coin reward. An unfinished ride earns the
            // route's reward scaled by distance ridden, truncated toward zero. For example, 100
            // coins over a 20,000 m route with 7,500 m ridden gives 37.
            EarnedCoins = activity.FinishTimeSeconds.HasValue
                ? eventDetail.CoinsForCompletion
                : (int)(eventDetail.Route.CoinsForCompletion / eventDetail.Route.DistanceMeters * activity.ElapsedDistanceInMeters);
            // Built from the rider's UID taken from the user snapshot, together with the event
            // split results and career levels.
            Leaderboard = new ActivitySummaryEventLeaderboardViewModel(activity.UserSnapshot.FirebaseUid, eventSplitsResults, careerLevels);
            FlyByRiders = new ActivitySummaryFlyByRidersViewModel(activity, careerLevels);
            Event = eventDetail;
            RouteSegments = routeSegments;
        }

        /// <summary>
        /// Only self-paced GPS events report a leaderboard, and only when it has results.
        /// </summary>
        public bool HasLeaderboard => 
            Event.Type == EventType.SelfPacedGPS &&
            Leaderboard.HasResults;

        /// <summary>
        /// Only group-ride events report fly-by riders, and only when there are some.
        /// </summary>
        public bool HasFlyByRiders =>
            Event.Type == EventType.GroupRide &&
            FlyByRiders.HasRiders;
    }
}
