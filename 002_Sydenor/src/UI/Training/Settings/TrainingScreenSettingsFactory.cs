/*
 * Builds the TrainingScreenSettings that a ride screen starts from, out of a
 * TrainingPrepareSettingsData request. CreateSettingsAsync sends the request down one of two
 * paths: a spectator path or a riding path. Each path fetches the data it needs in a fixed order:
 * event, then workout (riding only), then route, then multiplayer info. It then runs the start
 * checks and loads AR data. The riding path finally picks one TrainingScreenSettings factory based
 * on the event type and on the workout, control-workout and tutorial flags. Required fetches go
 * through TrainingStartUtils.HandleMandatoryTaskAsync with a network and a service failure reason.
 * Optional ones go through HandleOptionalTaskAsync with a warning text. The checks themselves
 * throw TrainingStartException with a specific reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client.Model.Exceptions;
using NLog;
using Sydenor.Backend;
using Sydenor.Backend.AR;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Friend;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.PacePartner;
using Sydenor.Backend.Route.PacePartner.Model;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.TrialChallenge;
using Sydenor.Backend.TrialChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Tutorial;
using Sydenor.Backend.Tutorial.Model;
using Sydenor.Backend.User;
using Sydenor.Backend.User.ReverseTrial;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.ControlWorkout;
using Sydenor.Backend.Workout.Model;
using PeldaRia.AR;
using PeldaRia.Logging;

namespace Sydenor.UI.Training.Settings
{
    /// <summary>
    /// Handles collection and fetching logic of all data needed for showing training. Specific methods
    /// <c>CheckXXX</c> handle cases where the request has completely failed (e.g. service is unavailable)
    /// and give the user a chance of repeating the attempt. Specific method <c>TryGetXXX</c> handle cases
    /// where we could theoretically go forward with the other data (if present) and just treat the missing data
    /// as if they were not specified.
    /// </summary>
    public class TrainingScreenSettingsFactory : ITrainingScreenSettingsFactory
    {
        /// <summary>
        /// Shared by all instances; used to record corrupted or failing AR files and gaps in pace
        /// partner data, which do not always stop the start.
        /// </summary>
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Collaborators are injected once through the constructor, each is required to be non-null
        /// there, and none is reassigned afterwards.
        /// </summary>
        private readonly ARManager arManager;
        private readonly IAvatarInfoManager avatarInfoManager;
        private readonly IAssetInstanceManager assetInstanceManager;
        private readonly IUserSubscriptionManager userSubscriptionManager;
        private readonly IUserSettingsManager userSettingsManager;
        private readonly IUserProfileManager userProfileManager;
        private readonly IRouteManager routeManager;
        private readonly IEventManager eventManager;
        private readonly IVirtualPartnerManager virtualPartnerManager;
        private readonly IWorkoutManager workoutManager;
        private readonly IServerDateTimeProvider serverDateTimeProvider;
        private readonly DeviceSetManager deviceSetManager;
        private readonly ReverseTrialManager reverseTrialManager;
        private readonly IMultiplayerDataManager multiplayerDataManager;
        private readonly IFriendManager friendsManager;
        private readonly IRideTutorialManager rideTutorialManager;
        private readonly IFeatureFlagManager featureFlagManager;
        private readonly IUserAvatarManager userAvatarManager;


        /// <summary>
        /// Each argument is null-checked and throws ArgumentNullException naming the parameter, so
        /// a missing registration fails at construction rather than mid-start; the assignment order
        /// differs from the parameter order and has no effect.
        /// </summary>
        public TrainingScreenSettingsFactory(
            IUserSettingsManager userSettingsManager,
            IUserSubscriptionManager userSubscriptionManager,
            IRouteManager routeManager,
            IEventManager eventManager,
            IWorkoutManager workoutManager,
            ARManager arManager,
            IAvatarInfoManager avatarInfoManager,
            IAssetInstanceManager assetInstanceManager,
            IVirtualPartnerManager virtualPartnerManager,
            IServerDateTimeProvider serverDateTimeProvider,
            DeviceSetManager deviceSetManager,
            ReverseTrialManager reverseTrialManager,
            IMultiplayerDataManager multiplayerDataManager,
            IUserProfileManager userProfileManager,
            IFriendManager friendsManager,
            IRideTutorialManager rideTutorialManager,
            IFeatureFlagManager featureFlagManager,
            IUserAvatarManager userAvatarManager
        )
        {
            this.routeManager = routeManager ?? throw new ArgumentNullException(nameof(routeManager));
            this.arManager = arManager ?? throw new ArgumentNullException(nameof(arManager));
            this.avatarInfoManager = avatarInfoManager ?? throw new ArgumentNullException(nameof(avatarInfoManager));
            this.assetInstanceManager = assetInstanceManager ??
                                        throw new ArgumentNullException(nameof(assetInstanceManager));
            this.userSettingsManager = userSettingsManager ?? throw new ArgumentNullException(nameof(userSettingsManager));
            this.userSubscriptionManager = userSubscriptionManager ?? throw new ArgumentNullException(nameof(userSubscriptionManager));
            this.eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
            this.workoutManager = workoutManager ?? throw new ArgumentNullException(nameof(workoutManager));
            this.virtualPartnerManager = virtualPartnerManager ?? throw new ArgumentNullException(nameof(virtualPartnerManager));
            this.serverDateTimeProvider = serverDateTimeProvider ?? throw new ArgumentNullException(nameof(serverDateTimeProvider));
            this.deviceSetManager = deviceSetManager ?? throw new ArgumentNullException(nameof(deviceSetManager));
            this.reverseTrialManager = reverseTrialManager ?? throw new ArgumentNullException(nameof(reverseTrialManager));
            this.multiplayerDataManager = multiplayerDataManager ?? throw new ArgumentNullException(nameof(multiplayerDataManager));
            this.userProfileManager = userProfileManager ?? throw new ArgumentNullException(nameof(userProfileManager));
            this.friendsManager = friendsManager ?? throw new ArgumentNullException(nameof(friendsManager));
            this.rideTutorialManager = rideTutorialManager ?? throw new ArgumentNullException(nameof(rideTutorialManager));
            this.featureFlagManager = featureFlagManager ?? throw new ArgumentNullException(nameof(featureFlagManager));
            this.userAvatarManager = userAvatarManager ?? throw new ArgumentNullException(nameof(userAvatarManager));
        }

        /// <summary>
        /// Single entry point: WatchMode selects the spectator path, everything else goes through
        /// the riding path; the token defaults to none.
        /// </summary>
        public async Task<TrainingScreenSettings> CreateSettingsAsync(TrainingPrepareSettingsData settings,
                                                                      CancellationToken token = default) =>
            settings.WatchMode ? await CreateWatchSettingsAsync(settings, token) : await CreateTrainingSettingsAsync(settings, token);

        /// <summary>
        /// The order of fetches matters: the event comes first because its route id and lap count
        /// override the requested route, and the workout comes before the route because it can
        /// supply the route when none was requested.
        /// </summary>
        private async Task<TrainingScreenSettings> CreateTrainingSettingsAsync(
            TrainingPrepareSettingsData settings,
            CancellationToken ct)
        {
            var eventData = await TryGetEventDetailAsync(settings, ct);
            var workoutData = await TryGetWorkoutDetailAsync(settings, ct);
            var routeData = await TryGetRouteDetailAsync(settings, eventData, workoutData, ct);
            // The multiplayer lookup needs the resolved route id, so it must follow the route
            // fetch.
            var serverInfo = await TryGetMultiplayerServerInfo(routeData.Id, settings, eventData);
            // Permissions are checked only after the event, workout and route were fetched; this
            // step can also register the user to the event as a side effect, before any AR data is
            // loaded.
            await CheckPermissionsToStartAsync(settings, eventData, ct);
            // For a non-AR route this yields two nulls and loads no avatar data.
            var (arData, arRoute) = await TryGetArDataAsync(routeData, settings.AsRouteCreatorPreview, ct);

            // Arms are tried top to bottom and an await inside an arm runs only when that arm is
            // chosen, so friends, tutorial scenario and partners are fetched only when needed. An
            // event that is neither a group ride nor a race matches no null arm and falls to the
            // default CreateTraining. Without an event, a workout wins over a control workout, and
            // a control workout over a tutorial. Example: WorkoutId 12 with ControlWorkoutType
            // Power gives CreateWorkout.
            return eventData switch
            {
                EventGroupRideDetail eventGroupRideDetail => TrainingScreenSettings.CreateGroupRide(
                    routeData,
                    arData,
                    arRoute,
                    serverInfo,
                    eventGroupRideDetail,
                    settings.SessionId,
                    await TryGetFriendsListAsync(ct),
                    routeData.RouteClimbs
                ),
                EventRaceDetail eventRaceDetail => TrainingScreenSettings.CreateRace(
                    routeData,
                    arData,
                    arRoute,
                    serverInfo,
                    eventRaceDetail,
                    settings.SessionId,
                    await TryGetFriendsListAsync(ct),
                    routeData.RouteSegments,
                    routeData.RouteClimbs
                ),
                null when workoutData != null => TrainingScreenSettings.CreateWorkout(workoutData, routeData, arData,
                    arRoute, serverInfo, settings.TrialChallengeTask, settings.SessionId),
                null when settings.ControlWorkoutType == ControlWorkoutType.Power => TrainingScreenSettings
                    .CreatePowerControlWorkout(routeData, arData, arRoute, serverInfo,
                        settings.ControlWorkoutTargetValue.GetValueOrDefault(), settings.SessionId),
                null when settings.ControlWorkoutType == ControlWorkoutType.Slope => TrainingScreenSettings
                    .CreateSlopeControlWorkout(routeData, arData, arRoute, serverInfo,
                        settings.ControlWorkoutTargetValue.GetValueOrDefault(), settings.SessionId),
                null when settings.Tutorial => TrainingScreenSettings
                    .CreateTutorial(
                        routeData, arData, arRoute, settings.SessionId,
                        await rideTutorialManager.GetRideTutorialScenarioAsync(ct)
                    ),
                _ => TrainingScreenSettings.CreateTraining(
                    routeData,
                    arData,
                    arRoute,
                    serverInfo,
                    routeData.RouteSegments,
                    routeData.RouteClimbs,
                    await TryGetVirtualPartnersAsync(routeData.Id, ct),
                    await TryGetPacePartnersAsync(routeData.Id),
                    settings.TrialChallengeTask,
                    settings.TeleportToUserFirebaseUid,
                    settings.SessionId,
                    await TryGetFriendsListAsync(ct),
                    settings.AsRideNext,
                    settings.AsLongTermChallengeStage,
                    ShouldOpenFocusMode(settings, routeData),
                    settings.AsRouteCreatorPreview
                )
            };
        }
        
        /// <summary>
        /// Spectator path: no workout is fetched, no subscription or registration check is made,
        /// and AR data is always loaded as a non-preview route.
        /// </summary>
        private async Task<TrainingScreenSettings> CreateWatchSettingsAsync(
            TrainingPrepareSettingsData settings,
            CancellationToken ct)
        {
            var eventData = await TryGetEventDetailAsync(settings, ct);
            // Passing null for the workout means a missing route id is not replaced by a workout's
            // recommended route here.
            var routeData = await TryGetRouteDetailAsync(settings, eventData, null, ct);
            var serverInfo = await TryGetMultiplayerServerInfo(routeData.Id, settings, eventData);
            // With no event this check returns at once, so a spectator setting can be built with
            // null event data.
            await CheckEventWatchableAsync(eventData);
            var (arData, arRoute) = await TryGetArDataAsync(routeData, false, ct);

            return TrainingScreenSettings.CreateSpectator(
                routeData, arData, arRoute, serverInfo, eventData, await TryGetFriendsListAsync(ct),
                settings.TeleportToUserFirebaseUid);
        }

        /// <summary>
        /// Tutorials skip every check. Otherwise the subscription is checked when
        /// AppConfig.CheckSubscription is set; then, for event rides only, the user is registered
        /// if needed and the event must be enterable.
        /// </summary>
        private async Task CheckPermissionsToStartAsync(
            TrainingPrepareSettingsData settings,
            EventDetail eventData, CancellationToken ct)
        {
            if (settings.Tutorial)
                return; // no permission check for tutorial

            if (AppConfig.CheckSubscription)
            {
                // True only when there is no event, which decides whether reverse trial free
                // meters may be used.
                var isActivityAvailableInPausedState = IsActivityAvailableInPausedState(eventData);
                await CheckSubscriptionAsync(isActivityAvailableInPausedState);
            }

            // Cancellation is observed only after the subscription step has fully finished.
            ct.ThrowIfCancellationRequested();

            if (eventData == null)
                return;

            // Registration is attempted only for unregistered users; its failures propagate and
            // stop the start.
            if (!eventData.IsUserRegistered)
            {
                await TryRegisterToEventAsync(eventData, ct);
                ct.ThrowIfCancellationRequested();
            }

            await CheckEventEnterableAsync(eventData);
            ct.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Because this is true exactly when eventData is null, every event ride is rejected in the
        /// free-meters branch of TryCheckReverseTrial.
        /// </summary>
        private static bool IsActivityAvailableInPausedState(EventDetail eventData) =>
            /* Event availability is not marked in server config: activity rides (yet) have no servers and there is no way to check eligibility for start.
                 * It therefore works similarly to events that use an adapted_activity selection path.
                 * But while marking specific activity as an event has been simple so far, there is also a free zwift route (without active server) which uses this path as well.
                 * As long as the current state of implementation for activity rides is isolated primarily without backend check, it is sufficient to use check for it like bellow but
                 * necessary to watch out for eventual changes if relevant. */
            eventData == null;

        /// <summary>
        /// Order of outcomes: a valid subscription returns at once. Otherwise a disallowed device
        /// throws. Otherwise the reverse trial is tried. If that declines, an expired subscription
        /// throws SubscriptionExpired and anything else throws Unknown. The subscription is always
        /// fetched fresh, never from cache.
        /// </summary>
        private async Task CheckSubscriptionAsync(bool isActivityAvailableInPausedState)
        {
            var subscription = await TrainingStartUtils.HandleMandatoryTaskAsync(() => userSubscriptionManager.GetUserSubscriptionAsync(forceFresh: true),
                TrainingStartFailureReason.SubscriptionFetchNetworkError,
                TrainingStartFailureReason.SubscriptionFetchServiceError);

            // With IgnoreNumberOfDevicesCheck set, validity ignores the device count, and the
            // device-limit throw below is skipped too.
            if (AppConfig.IgnoreNumberOfDevicesCheck ? subscription.IsValidWithoutDeviceCheck : subscription.IsValid )
                return;

            /* Device limit should be checked first, before reverse trial.
             * Rec: navigation is state based. We are failing sooner than later to avoid jumping back to onboarding flow (if eventual reverse trial complication)
             */
            if (!subscription.IsDeviceAllowed && !AppConfig.IgnoreNumberOfDevicesCheck)
                throw new TrainingStartException(TrainingStartFailureReason.SubscriptionDeviceNotAllowed);

            // not reauthorized subscription, let reauthorize let reverse trial try

            if (await TryCheckReverseTrial(isActivityAvailableInPausedState))
                return;

            // All authorization attempts failed, let's inform the user
            if (subscription.IsExpired)
                throw new TrainingStartException(TrainingStartFailureReason.SubscriptionExpired);

            // Reached only when the subscription is invalid, the device is allowed or ignored, the
            // reverse trial returned false, and the subscription is not marked expired.
            throw new TrainingStartException(TrainingStartFailureReason.Unknown);
        }

        /// <summary>
        /// Returns true on a daily pass, false only when the user is not in free meters, and
        /// otherwise throws or returns depending on the ride type and the remaining meters.
        /// </summary>
        private async Task<bool> TryCheckReverseTrial(bool isActivityAvailableInPausedState)
        {
            if (await reverseTrialManager.TryRefreshIsInDailyPassAsync())
                return true;


            if (!await reverseTrialManager.TryRefreshIsInFreeMetersAsync())
                return false; // Not in free meters, but if checking reverse trial failed, do not inform the specific error. This is informed for security reasons.

            // A user in free meters who starts an event ride ends here, since the flag is false
            // whenever an event is present.
            if (!isActivityAvailableInPausedState) // There are no backend free meters for activity rides, in the case of failure it is acceptable to just notify that subscription has expired
                throw new TrainingStartException(TrainingStartFailureReason.SubscriptionReverseTrialNotValidActivity);

            // PrepareTraining runs before MetersAvailable is read, so the test below uses the
            // value after that call.
            reverseTrialManager.PrepareTraining();

            // Example: 120 meters left lets the ride start; 0 throws
            // SubscriptionReverseTrialNoMetersAvailable.
            if (reverseTrialManager.MetersAvailable > 0)
                return true;

            throw new TrainingStartException(TrainingStartFailureReason.SubscriptionReverseTrialNoMetersAvailable);
        }

        /// <summary>
        /// Non-AR routes get (null, null) with no error. For AR routes the file path is fetched,
        /// the data loaded and an ARRoute built from it. A JSON or IO failure while loading removes
        /// the file and retries the whole method once, through recursion with attempt raised to 1.
        /// </summary>
        private async Task<(ARData, ARRoute)> TryGetArDataAsync(RouteDetail route, bool isRouteCreatorPreview, CancellationToken ct, int attempt = 0)
        {
            if (!route.IsAr)
                return (null, null);

            // Runs on every attempt, including the retry, before the file is fetched.
            arManager.ClearCacheByCapacity();

            var arFilePath = await TrainingStartUtils.HandleMandatoryTaskAsync(() => arManager.GetARFileAsync(route, isRouteCreatorPreview, ct),
                TrainingStartFailureReason.ARDataFetchNetworkError,
                TrainingStartFailureReason.ARDataFetchServiceError);
            ct.ThrowIfCancellationRequested();

            ARData arData = null;
            // An empty or null path skips loading, leaving arData null so the general AR error is
            // thrown below.
            if (!string.IsNullOrEmpty(arFilePath))
            {
                try
                {
                    arData = await arManager.LoadARData(arFilePath, ct);
                }
                catch (Exception e) when (e is System.Text.Json.JsonException or System.IO.IOException)
                {
                    // Example: the first failure (attempt 0) deletes the file and recurses with
                    // attempt 1, which fetches the file again; a second failure only logs and
                    // falls through to the general error.
                    if (attempt < 1)
                    {
                        Log.Warn(e, "ArData for route: {RouteId} are corrupted, file will be removed", route.Id);
                        arManager.RemoveArFile(route.Id);
                        attempt++;
                        return await TryGetArDataAsync(route, isRouteCreatorPreview, ct, attempt);
                    }

                    Log.Error(e, "ArData for route: {RouteId} are corrupted and too many attempts", route.Id);
                }
                catch (OperationCanceledException)
                {
                    /* benign cancellation */
                }
                catch (Exception e)
                {
                    Log.Error(e, "LoadARData failed for route: {RouteId}", route.Id);
                }
                ct.ThrowIfCancellationRequested();
            }
            
            // Null here means an empty path, a second corrupted load, or any other load failure.
            if (arData == null)
                throw new TrainingStartException(TrainingStartFailureReason.ARDataFetchGeneralError);

            // The ARRoute is built on the thread pool; the token only keeps it from starting if
            // cancellation already happened, and any failure is reported with the AR fetch
            // reasons.
            var arRoute = await TrainingStartUtils.HandleMandatoryTaskAsync(() => Task.Run(() => new ARRoute(arData.Route, arData.Version), ct),
                TrainingStartFailureReason.ARDataFetchNetworkError,
                TrainingStartFailureReason.ARDataFetchServiceError);
            // Avatar prefabs are prefetched only on this AR path; non-AR routes returned earlier
            // without them.
            ct.ThrowIfCancellationRequested();

            // Prefetch Avatar data for In-Session
            await TrainingStartUtils.HandleMandatoryTaskAsync(() => PrefetchAvatarDataAsync(ct),
                TrainingStartFailureReason.AvatarFetchNetworkError,
                TrainingStartFailureReason.AvatarFetchServiceError);

            return (arData, arRoute);
        }

        /// <summary>
        /// Loads the prefabs for the current user's avatar setup, then the default prefabs; either
        /// load reporting false throws AvatarFetchGeneralError, so the true result is all a caller
        /// ever receives.
        /// </summary>
        private async Task<bool> PrefetchAvatarDataAsync(CancellationToken ct)
        {
            var avatarSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync(ct);
            ct.ThrowIfCancellationRequested();

            var prefabsLoaded = await assetInstanceManager.LoadPrefabsAsync(avatarSetup, true, ct);
            ct.ThrowIfCancellationRequested();

            if (!prefabsLoaded)
                throw new TrainingStartException(TrainingStartFailureReason.AvatarFetchGeneralError);

            var defaultPrefabsLoaded = await assetInstanceManager.LoadDefaultPrefabsAsync(ct);
            ct.ThrowIfCancellationRequested();

            if (!defaultPrefabsLoaded)
                throw new TrainingStartException(TrainingStartFailureReason.AvatarFetchGeneralError);
            return true;
        }

        /// <summary>
        /// A route creator preview is read from its file path and skips id resolution, the
        /// consistency check and lap expansion. Otherwise the id is taken from the event's route
        /// first, then from settings.RouteId, and then from the workout's recommended route or a
        /// fixed id.
        /// </summary>
        private async Task<RouteDetail> TryGetRouteDetailAsync(TrainingPrepareSettingsData settings, EventDetail eventData,
                                                               WorkoutDetail workout, CancellationToken ct)
        {
            if (settings.AsRouteCreatorPreview)
            {
                return await TrainingStartUtils.HandleMandatoryTaskAsync(
                    () => routeManager.GetCreatorPreviewRouteDetail(settings.RouteCreatorPreviewFilePath, ct),
                    TrainingStartFailureReason.RouteFetchNetworkError,
                    TrainingStartFailureReason.RouteFetchServiceError);
            }

            var routeId = eventData?.Route.Id ?? settings.RouteId;
            // Example: no event, RouteId 0 and a workout without a recommended route fall back to
            // the fixed id; RouteId 5 keeps 5 and the workout's route is ignored.
            if (workout != null && routeId == 0)
            {
                routeId = workout.RecommendedRouteDetail?.Id ?? 93582;
            }

            var route = await TrainingStartUtils.HandleMandatoryTaskAsync(() => routeManager.GetRouteDetailAsync(routeId, false, ct),
                TrainingStartFailureReason.RouteFetchNetworkError,
                TrainingStartFailureReason.RouteFetchServiceError);

            // A null result is reported as a service error, the same reason as a failed call.
            if (route == null)
            {
                throw new TrainingStartException(TrainingStartFailureReason.RouteFetchServiceError);
            }

            // The check runs on the route as fetched, before any lap expansion.
            if (!route.CheckConsistency())
                throw new TrainingStartException(TrainingStartFailureReason.RouteConsistencyCheck);

            // With no event, IsMultiLap counts as false; for a multi-lap event the route is
            // replaced by its expansion to eventData.Laps laps.
            if (eventData?.IsMultiLap ?? false)
                route = route.ToMultiLapRouteDetail(eventData.Laps);
            return route;
        }

        /// <summary>
        /// A null or empty EventSessionId means a ride without an event; otherwise the event is
        /// always fetched fresh, and a null result is treated as a service error.
        /// </summary>
        private async Task<EventDetail> TryGetEventDetailAsync(TrainingPrepareSettingsData settings, CancellationToken ct)
        {
            if (string.IsNullOrEmpty(settings.EventSessionId))
                return null;

            var eventData = await TrainingStartUtils.HandleMandatoryTaskAsync(() => eventManager.GetFreshEventDetailAsync(settings.EventSessionId, ct),
                TrainingStartFailureReason.EventFetchNetworkError, TrainingStartFailureReason.EventFetchServiceError);
            ct.ThrowIfCancellationRequested();

            if (eventData == null)
            {
                throw new TrainingStartException(TrainingStartFailureReason.EventFetchServiceError);
            }

            return eventData;
        }

        /// <summary>
        /// A WorkoutId of 0 or below, for example -1, means no workout; a null result for a
        /// positive id is treated as a service error.
        /// </summary>
        private async Task<WorkoutDetail> TryGetWorkoutDetailAsync(TrainingPrepareSettingsData settings, CancellationToken ct)
        {
            if (settings.WorkoutId <= 0)
                return null;

            var workoutData = await TrainingStartUtils.HandleMandatoryTaskAsync(
                () => workoutManager.GetWorkoutAsync(settings.WorkoutId, ct),
                TrainingStartFailureReason.WorkoutFetchNetworkError,
                TrainingStartFailureReason.WorkoutFetchServiceError);
            ct.ThrowIfCancellationRequested();

            if (workoutData == null)
            {
                throw new TrainingStartException(TrainingStartFailureReason.WorkoutFetchServiceError);
            }

            return workoutData;
        }

        /// <summary>
        /// Whether the personal-best rider is included comes from local settings; per the class
        /// summary, failures here leave the ride without virtual partners rather than stopping it.
        /// </summary>
        private async Task<List<VirtualPartnerRiderDefinition>> TryGetVirtualPartnersAsync(int routeId, CancellationToken ct)
        {
            var includePr = userSettingsManager.GetLocalSettings().PersonalBestVirtualRider;

            return await TrainingStartUtils.HandleOptionalTaskAsync(
                () => virtualPartnerManager.GetVirtualPartnerRiderDefinitions(routeId, includePr, ct),
                I18n.Get("TrainingStartWarningVirtualPartners"));
        }

        /// <summary>
        /// Returns null when no pace partners are configured or the route has no passes. Otherwise
        /// it builds one definition per configured entry from the user's Ftp and Weight, and gives
        /// each the downloaded pass closest to its W/kg. Partners whose pass cannot be found or
        /// downloaded stay in the list without an initial pass.
        /// </summary>
        private async Task<List<PacePartnerRiderDefinition>> TryGetPacePartnersAsync(int routeId)
        {
            return await TrainingStartUtils.HandleOptionalTaskAsync(async () =>
                {
                    var ppSettings = userSettingsManager.GetRemoteSettings().PacePartners;
                    // Matches both a null and an empty settings array.
                    if (ppSettings is not { Length: > 0 })
                        return null;

                    // Any user without a road bike gets the "timetrial" pass table.
                    var bikeType = userAvatarManager.HasRoadBike() ? "road" : "timetrial";

                    var userProfile = await userProfileManager.GetUserAsync();
                    var user = userProfile; // so we can use it in LINQ (basically closure on local variable)
                    var passTable = await routeManager.GetPacePartnersAsync(routeId, bikeType, user);
                    if (passTable.IsEmpty)
                    {
                        Log.Warn("Table of pace partner passes for route {RouteId} contains no passes", routeId);
                        return null;
                    }

                    // The two tuple items of each settings entry are passed on in order, together
                    // with the shared pass table.
                    var ppDefinitions = ppSettings.Select(x =>
                            new PacePartnerRiderDefinition(x.Item1, x.Item2, user.Ftp, user.Weight, passTable))
                        .ToList();

                    // Passes are downloaded one after another, one request per partner.
                    foreach (var pp in ppDefinitions)
                    {
                        var passInfo = passTable.GetClosestPass(pp.Wkg);
                        if (passInfo == null)
                        {
                            Log.Warn(
                                "Failed to find closest pass for pace partner with {Wkg}, out of options {WkgOptions}",
                                pp.Wkg, string.Join(",", passTable.Passes.Select(x => $"{x.WeightedPower:0.0}")));
                            // continue keeps this partner in the returned list, with
                            // SetInitialPass never called.
                            continue;
                        }

                        var initialPass = await routeManager.FetchPacePartnerPassAsync(passInfo.TimeseriesUrl);
                        if (initialPass == null)
                        {
                            Log.Warn("Failed to download pass for pace rider {Url}", passInfo.TimeseriesUrl);
                            continue;
                        }

                        pp.SetInitialPass(initialPass);
                    }

                    return ppDefinitions;
                },
                I18n.Get("TrainingStartWarningPacePartners"));
        }
        
        /// <summary>
        /// Checks in order: the enterable flag, then server time sync, then the smart-trainer rule.
        /// A missing bike device set counts as having no resistance controller.
        /// </summary>
        private async Task CheckEventEnterableAsync(EventDetail eventData)
        {
            if (!eventData.IsEnterable)
                throw new TrainingStartException(TrainingStartFailureReason.EventNotEnterable);
            
            await CheckTimeSynchronizationAsync();

            var isSmartTrainerAvailable = deviceSetManager.BikeDeviceSet?.ResistanceController != null;
            if (eventData.IsOnlySmartTrainers && !isSmartTrainerAvailable)
                throw new TrainingStartException(TrainingStartFailureReason.EventOnlySmartTrainersAllowed);
        }

        /// <summary>
        /// No event means nothing to check; otherwise the event must be watchable and server time
        /// must be in sync.
        /// </summary>
        private async Task CheckEventWatchableAsync(EventDetail eventData)
        {
            if (eventData == null)
                return;
            
            if (!eventData.IsWatchable)
                throw new TrainingStartException(TrainingStartFailureReason.EventNotWatchable);
            
            await CheckTimeSynchronizationAsync();
        }
        
        /// <summary>
        /// Synchronizes only when not already synchronized, makes one attempt, and throws if time
        /// is still not synchronized afterwards.
        /// </summary>
        private async Task CheckTimeSynchronizationAsync()
        {
            if (serverDateTimeProvider.ServerTimeSynchronized)
                return;
            
            await serverDateTimeProvider.SynchronizeServerTimeAsync();
            
            if (!serverDateTimeProvider.ServerTimeSynchronized)
                throw new TrainingStartException(TrainingStartFailureReason.TimeSynchronizationFailed);
            
        }

        /// <summary>
        /// If a BffApiErrorException reaches here, error code "400" becomes
        /// EventRegistrationsClosed with the original exception kept as the inner exception. Other
        /// codes are rethrown unchanged with their stack, and other exception types pass straight
        /// through.
        /// </summary>
        private async Task TryRegisterToEventAsync(EventDetail eventData, CancellationToken ct)
        {
            try
            {
                await TrainingStartUtils.HandleMandatoryTaskAsync(() => eventManager.RegisterAsync(eventData.Id, ct: ct),
                    TrainingStartFailureReason.EventFetchNetworkError, TrainingStartFailureReason.EventFetchServiceError);
            }
            catch (BffApiErrorException ae)
            {
                /* There is potentially a chance to receive an error for an event that was marked as open for registrations,
                 * but was not updated (a user leaves the Options app, which starts this app) and closed in the meantime:
                 * on receiving specific error code from the server show a message. */
                if (ae.Error.Code == "400")
                    throw new TrainingStartException(TrainingStartFailureReason.EventRegistrationsClosed, ae);
                
                throw;
            }
        }

        /// <summary>
        /// Optional fetch; the warning text given is the method name rather than a translated
        /// string.
        /// </summary>
        private async Task<IReadOnlyList<FriendData>> TryGetFriendsListAsync(CancellationToken ct = default)
        {
            return await TrainingStartUtils.HandleOptionalTaskAsync(() => friendsManager.GetAllFriendsAsync(ct),
                nameof(TryGetFriendsListAsync));
        }

        /// <summary>
        /// An explicit FocusMode request always wins. Video routes never open in focus mode. When
        /// the MapView flag is on it returns false, and otherwise it returns true. Example:
        /// FocusMode false, a non-video route and the flag off gives true.
        /// </summary>
        private bool ShouldOpenFocusMode(TrainingPrepareSettingsData settings, RouteDetail routeDetail)
        {
            /* Point of this is where (what type of overlay/usage mode) user starts before starting anything. I.e., not where a training is switching into. */
            if (settings.FocusMode)
                return true;
            // Regardless of feature flag, this is not supported for Video rides in kCortex and not to be used in Native AR.
            // For the purpose of Map View this is falsey, thus it defaults to FocusMode.
            if (routeDetail.IsVideoRoute)
                return false;
            
            // A null manager or an unset flag counts as off and leads to true.
            if (featureFlagManager?.GetBool(FeatureFlag.MapView) ?? false)
                return false;

            return true;
        }

        /// <summary>
        /// Tutorials get null without any request. Event rides ask for the event's server info, and
        /// all other rides ask for the route's.
        /// </summary>
        private async Task<MultiplayerServerInfo> TryGetMultiplayerServerInfo(int routeId, TrainingPrepareSettingsData settings,
                                                                              EventDetail eventData)
        {
            if (settings.Tutorial)
                return null;

            // The request starts here, before HandleOptionalTaskAsync runs; the lambda below only
            // hands back this already running task.
            var multiplayerInfoTask = eventData == null
                // We may not need to check the event availability if the event data is not null?? 
                // This is just to be sure that everything is consistent.
                ? multiplayerDataManager.GetRouteInfoAsync(routeId)
                : multiplayerDataManager.GetEventInfoAsync(eventData);

            return await TrainingStartUtils.HandleOptionalTaskAsync(() => multiplayerInfoTask,
                I18n.Get("TrainingStartWarningMultiplayerInfo"));
        }
    }
}
