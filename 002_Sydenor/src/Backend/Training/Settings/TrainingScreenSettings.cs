/*
 * Holds the settings for one training session: the route and AR data, the multiplayer server, the
 * event, the workout, partners, friends and the activity type. The constructor is private, so
 * every instance comes from one of the static factories. Each factory fills only the fields its
 * mode uses and leaves the rest null, false or zero. The computed properties here and the
 * extension methods in TrainingScreenSettingsExtensions read these values to decide which features
 * the session turns on. Only LiveSegments, EtaRider and the public Friends field can be changed
 * after creation.
 */
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Activity.Model;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.PacePartner.Model;
using Sydenor.Backend.Route.RouteClimbs.Model;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Tutorial.Model;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Route.EtaRider;
using PeldaRia.AR;
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Training.Settings
{
    public class TrainingScreenSettings
    {
        /// <summary>
        /// Private so that callers must use a factory, which always sets a matching
        /// ActivityTrainingType together with the data that type needs.
        /// </summary>
        private TrainingScreenSettings() { }

        /// <summary>
        /// Starts as a fresh random id. Every factory that takes a sessionId overwrites it.
        /// CreateSpectator takes none, so each spectator session keeps its own new id.
        /// </summary>
        public Guid SessionId { get; private set; } = Guid.NewGuid();

        public RouteDetail Route { get; private set; }

        public ARData ArData { get; private set; }

        public ARRoute ArRoute { get; private set; }

        public MultiplayerServerInfo MultiplayerServerInfo { get; private set; }

        public EventDetail EventData { get; private set; }

        public EventGroupRideDetail GroupRide { get; private set; }

        public ActivityTrainingType ActivityTrainingType { get; private set; }

        public IReadOnlyList<RouteSplitResultContractData> SplitResults { get; private set; }

        public List<RouteSegment> Segments { get; private set; }

        public List<RouteClimb> Climbs { get; private set; }

        public List<VirtualPartnerRiderDefinition> VirtualPartners { get; private set; }

        public List<PacePartnerRiderDefinition> PacePartners { get; private set; }

        public WorkoutDetail Workout { get; private set; }

        public string TeleportToUserFirebaseUid { get; private set; }

        public RideTutorialScenario RideTutorialScenario { get; private set; }

        public TrialChallengeTaskItem TrialChallengeTask { get; private set; }

        /// <summary>
        /// A public field, not a property, so any code holding the instance can replace the list.
        /// CreateTutorial and CreateWorkout leave it null.
        /// </summary>
        public IReadOnlyList<FriendData> Friends;

        /// <summary>
        /// Means target power for CreatePowerControlWorkout and target slope for
        /// CreateSlopeControlWorkout. It stays 0 in every other mode.
        /// </summary>
        public double TargetValue { get; private set; }

        /// <summary>
        /// Has a public setter, unlike most members, so live segments can be attached after the
        /// factory has built the instance.
        /// </summary>
        public RouteLiveSegments LiveSegments { get; set; }

        /// <summary>
        /// Also publicly settable, so it can be assigned after construction.
        /// </summary>
        public EtaRiderData EtaRider { get; set; }

        public bool AsRideNext { get; private set; }

        public bool AsLongTermChallengeStage { get; private set; }

        public bool FocusMode { get; private set; }

        /// <summary>
        /// True for both control workout kinds. A plain Workout gives false.
        /// </summary>
        public bool IsControlWorkout => ActivityTrainingType is ActivityTrainingType.PowerControlWorkout or ActivityTrainingType.SlopeControlWorkout;

        /// <summary>
        /// Needs both the AR route and the AR data. If either is null, the session is not an AR
        /// route.
        /// </summary>
        public bool IsArRoute => ArRoute != null && ArData != null;

        /// <summary>
        /// A null Route gives false rather than throwing.
        /// </summary>
        public bool IsVideoRoute => Route?.IsVideoRoute ?? false;

        public bool TutorialMode => ActivityTrainingType == ActivityTrainingType.Tutorial;

        /// <summary>
        /// Both null and "" mean the session does not jump to another rider. CreateSpectator leaves
        /// the uid null by default.
        /// </summary>
        public bool ImmediateTeleportToUser => !string.IsNullOrEmpty(TeleportToUserFirebaseUid);

        /// <summary>
        /// Stores the race in EventData, because EventRaceDetail is passed where an EventDetail is
        /// expected. GroupRide stays null. Segments and climbs may be omitted and then stay null.
        /// </summary>
        public static TrainingScreenSettings CreateRace(
          RouteDetail route,
          ARData ar,
          ARRoute arRoute,
          MultiplayerServerInfo serverInfo,
          EventRaceDetail race,
          Guid sessionId,
          IReadOnlyList<FriendData> friends,
          List<RouteSegment> segments = null,
          List<RouteClimb> climbs = null)
        {
            return new()
            {
                Route = route,
                ArData = ar,
                ArRoute = arRoute,
                MultiplayerServerInfo = serverInfo,
                EventData = race,
                ActivityTrainingType = ActivityTrainingType.Race,
                SessionId = sessionId,
                Friends = friends,
                Segments = segments,
                Climbs = climbs
            };
        }

        /// <summary>
        /// Fills GroupRide and leaves EventData null. Extensions that read the group ride, such as
        /// drafting and reality level, rely on GroupRide being set here.
        /// </summary>
        public static TrainingScreenSettings CreateGroupRide(
            RouteDetail route,
            ARData ar,
            ARRoute arRoute,
            MultiplayerServerInfo serverInfo,
            EventGroupRideDetail ride,
            Guid sessionId,
            IReadOnlyList<FriendData> friends,
            List<RouteClimb> climbs = null)
        {
            return new()
            {
                Route = route,
                ArData = ar,
                ArRoute = arRoute,
                MultiplayerServerInfo = serverInfo,
                GroupRide = ride,
                ActivityTrainingType = ActivityTrainingType.GroupRide,
                SessionId = sessionId,
                Friends = friends,
                Climbs = climbs
            };
        }

        /// <summary>
        /// Builds a solo route ride with optional segments, climbs, virtual and pace partners, a
        /// trial challenge task and a teleport target. The flags asRideNext, asLongTermChallenge
        /// and focusMode are copied as they are. asRouteCreatorPreview is only used to pick the
        /// type and is not stored.
        /// </summary>
        public static TrainingScreenSettings CreateTraining(
            RouteDetail route,
            ARData ar,
            ARRoute arRoute,
            MultiplayerServerInfo serverInfo,
            List<RouteSegment> segments,
            List<RouteClimb> climbs,
            List<VirtualPartnerRiderDefinition> partners,
            List<PacePartnerRiderDefinition> pacePartners,
            TrialChallengeTaskItem trialChallengeTask,
            string teleportToUserFirebaseUid,
            Guid sessionId,
            IReadOnlyList<FriendData> friends,
            bool asRideNext = false,
            bool asLongTermChallenge = false,
            bool focusMode = false,
            bool asRouteCreatorPreview = false
            )
        {
            var type = ActivityTrainingType.Route;
            // A creator preview, or a route with this exact id, opens as a creator preview instead
            // of a classic route ride, which changes pause, pin drag, countdown and warmup rules.
            if (asRouteCreatorPreview || route != null && route.Id == 2147483643)
            {
                type = ActivityTrainingType.CreatorPreview;
            }

            return new()
            {
                Route = route,
                ArData = ar,
                ArRoute = arRoute,
                MultiplayerServerInfo = serverInfo,
                ActivityTrainingType = type,
                Segments = segments,
                Climbs = climbs,
                VirtualPartners = partners,
                PacePartners = pacePartners,
                TrialChallengeTask = trialChallengeTask,
                SessionId = sessionId,
                TeleportToUserFirebaseUid = teleportToUserFirebaseUid,
                Friends = friends,
                AsRideNext = asRideNext,
                AsLongTermChallengeStage = asLongTermChallenge,
                FocusMode = focusMode
            };
        }

        public static TrainingScreenSettings CreateTutorial(
            RouteDetail route,
            ARData ar,
            ARRoute arRoute,
            Guid sessionId,
            RideTutorialScenario tutScenario)
        {
            // Without a scenario the session falls back to a plain route ride built by
            // CreateTraining. That ride has no server, partners or friends, and its type is Route,
            // or CreatorPreview if the route Id matches. Tutorial is only chosen when a scenario
            // is present.
            if (tutScenario == null)
            {
                return CreateTraining(route, ar, arRoute, null, null, null, null, null, null, null, sessionId, null);
            }

            // Leaves MultiplayerServerInfo null, so CanMultiplayer reports false for a tutorial.
            return new()
            {
                ActivityTrainingType = ActivityTrainingType.Tutorial,
                Route = route,
                ArData = ar,
                ArRoute = arRoute,
                RideTutorialScenario = tutScenario,
                SessionId = sessionId
            };
        }

        /// <summary>
        /// Sets no ActivityTrainingType, so the type keeps the enum's default value. Extensions
        /// that branch on Unspecified then look at EventData to tell watching an event apart from
        /// other sessions.
        /// </summary>
        public static TrainingScreenSettings CreateSpectator(
            RouteDetail route,
            ARData ar,
            ARRoute arRoute,
            MultiplayerServerInfo serverInfo,
            EventDetail eventData,
            IReadOnlyList<FriendData> friends,
            string teleportToUserFirebaseUid = null)
        {
            return new()
            {
                Route = route,
                ArData = ar,
                ArRoute = arRoute,
                MultiplayerServerInfo = serverInfo,
                EventData = eventData,
                TeleportToUserFirebaseUid = teleportToUserFirebaseUid,
                Friends = friends
            };
        }

        /// <summary>
        /// Workouts get no friends.
        /// </summary>
        public static TrainingScreenSettings CreateWorkout(WorkoutDetail workout, RouteDetail route, ARData ar, ARRoute arRoute, MultiplayerServerInfo serverInfo, TrialChallengeTaskItem trialChallengeTask, Guid sessionId)
        {
            // Takes no segments, climbs or partners. Those lists stay null.
            return new()
            {
                MultiplayerServerInfo = serverInfo,
                Workout = workout,
                Route = route,
                ActivityTrainingType = ActivityTrainingType.Workout,
                ArData = ar,
                ArRoute = arRoute,
                TrialChallengeTask = trialChallengeTask,
                SessionId = sessionId
            };
        }

        /// <summary>
        /// Stores targetPower in the shared TargetValue. IsControlWorkout is true for this type.
        /// </summary>
        public static TrainingScreenSettings CreatePowerControlWorkout(RouteDetail route, ARData ar, ARRoute arRoute, MultiplayerServerInfo serverInfo, double targetPower, Guid sessionId)
        {
            return new()
            {
                MultiplayerServerInfo = serverInfo,
                Route = route,
                ActivityTrainingType = ActivityTrainingType.PowerControlWorkout,
                ArData = ar,
                ArRoute = arRoute,
                TargetValue = targetPower,
                SessionId = sessionId
            };
        }

        /// <summary>
        /// Reuses TargetValue for the slope target. The type alone tells whether the value is a
        /// slope or a power.
        /// </summary>
        public static TrainingScreenSettings CreateSlopeControlWorkout(RouteDetail route, ARData ar, ARRoute arRoute, MultiplayerServerInfo serverInfo, double targetSlope, Guid sessionId)
        {
            return new()
            {
                MultiplayerServerInfo = serverInfo,
                Route = route,
                ActivityTrainingType = ActivityTrainingType.SlopeControlWorkout,
                ArData = ar,
                ArRoute = arRoute,
                TargetValue = targetSlope,
                SessionId = sessionId
            };
        }
    }
}
