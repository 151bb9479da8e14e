/*
 * Builds the settings object that opens the ride screen, either for riding or for watching as a
 * spectator. CreateSettingsAsync picks the path, and both paths start with SanitizeInputAsync,
 * which loads event and workout details in parallel, then resolves the route and the multiplayer
 * server info. The ride path then runs permission checks (subscription, reverse trial, event
 * registration, enterability), loads AR and avatar data for AR routes, and picks one
 * TrainingScreenSettings factory method by event type and settings flags. Most failures surface as
 * EnterTrainingOrWatchException with a localized message, while friends and pace partner lookups
 * fall back to empty results. Cancellation is checked between most awaited steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.AR;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.User;
using Sydenor.Backend.User.ReverseTrial;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Event;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Http.RequestManager.Exceptions;
using Sydenor.Backend.Multiplayer;
using Sydenor.Backend.Multiplayer.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.PacePartner.Model;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Friend;
using Sydenor.Backend.Friend.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Tutorial;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Training;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.ControlWorkout;
using Sydenor.Backend.Workout.Model;
using PeldaRia.AR;
using PeldaRia.Logging;

namespace Sydenor.UI.Training
{
    /// <summary>
    /// Holds only readonly references to injected managers, so every call reads current state from
    /// those managers and keeps nothing between calls.
    /// </summary>
    public class TrainingScreenSettingsFactory : ITrainingScreenSettingsFactory
    {
        /// <summary>
        /// Static logger shared by all instances of the factory.
        /// </summary>
        private static readonly ILogger Log = SydenorLogger.GetLogger();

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
        private readonly BffFriendManager friendsManager;
        private readonly IRideTutorialManager rideTutorialManager;
        private readonly IFeatureFlagManager featureFlagManager;
        private readonly IUserAvatarManager userAvatarManager;

        /// <summary>
        /// Every dependency is required: a null argument throws ArgumentNullException naming that
        /// parameter, so later code uses the fields without null checks.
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
            BffFriendManager friendsManager,
            IRideTutorialManager rideTutorialManager,
            IFeatureFlagManager featureFlagManager,
            IUserAvatarManager userAvatarManager)
        {
            this.routeManager = routeManager ?? throw new ArgumentNullException(nameof(routeManager));
            this.arManager = arManager ?? throw new ArgumentNullException(nameof(arManager));
            this.avatarInfoManager = avatarInfoManager ?? throw new ArgumentNullException(nameof(avatarInfoManager));
            this.assetInstanceManager = assetInstanceManager ?? throw new ArgumentNullException(nameof(assetInstanceManager));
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
        /// Resolved again on each access and read only to put the user's id into error messages.
        /// </summary>
        private Sydenor.Backend.User.Model.IUserProfile CurrentUser => userProfileManager.GetUser();

        /// <summary>
        /// WatchMode selects the spectator path, which skips subscription and registration checks;
        /// any exception from either path reaches the caller unchanged.
        /// </summary>
        public async Task<TrainingScreenSettings> CreateSettingsAsync(TrainingPrepareSettingsData settings, CancellationToken token = default)
        {
            var settingsFactory = settings.WatchMode
                ? await CreateWatchSettingsAsync(settings, token)
                : await CreateTrainingSettingsAsync(settings, token);

            return settingsFactory;
        }

        /// <summary>
        /// The order matters: input is resolved first, permission checks may register the user to
        /// the event, and only then is AR data downloaded, so a refused user never triggers the
        /// download.
        /// </summary>
        private async Task<TrainingScreenSettings> CreateTrainingSettingsAsync(TrainingPrepareSettingsData settings, CancellationToken token)
        {
            ARData arData = null;
            ARRoute arRoute = null;

            // The workout detail returned here is read only by the workout branch of the switch
            // below.
            var (routeDetail, serverInfo, eventDetail, workoutDetail) = await SanitizeInputAsync(settings, token);
            await CheckPermissionAsync(eventDetail, settings, token);

            token.ThrowIfCancellationRequested();

            // For non-AR routes arData and arRoute stay null and are passed as null to whichever
            // factory method is chosen.
            if (routeDetail.IsAr)
            {
                (arData, arRoute) = await FetchArDataAsync(routeDetail, settings.AsRouteCreatorPreview, token);
            }

            // Arms are tested top to bottom: group ride and race by event type, then, with no
            // event, workout, power control, slope control, tutorial and finally free training. An
            // event of any other EventDetail type also falls to the default arm. Example: no
            // event, WorkoutId 12 and ControlWorkoutType Power gives CreateWorkout, because the
            // workout arm comes first. Awaits inside an arm run only for the chosen arm, so
            // friends are fetched only for group rides, races and free training.
            return eventDetail switch
            {
                EventGroupRideDetail groupRide => TrainingScreenSettings.CreateGroupRide(
                    routeDetail,
                    arData,
                    arRoute,
                    serverInfo,
                    groupRide,
                    settings.SessionId,
                    await FetchFriendsListAsync(token),
                    routeDetail.RouteClimbs
                ),
                EventRaceDetail race => TrainingScreenSettings.CreateRace(
                    routeDetail,
                    arData,
                    arRoute,
                    serverInfo,
                    race,
                    settings.SessionId,
                    await FetchFriendsListAsync(token),
                    routeDetail.RouteSegments,
                    routeDetail.RouteClimbs
                ),
                null when workoutDetail != null => TrainingScreenSettings.CreateWorkout(
                    workoutDetail,
                    routeDetail,
                    arData,
                    arRoute,
                    serverInfo, 
                    settings.TrialChallengeTask,
                    settings.SessionId
                ),
                null when settings.ControlWorkoutType == ControlWorkoutType.Power => TrainingScreenSettings.CreatePowerControlWorkout(
                    routeDetail,
                    arData,
                    arRoute,
                    serverInfo,
                    settings.ControlWorkoutTargetValue.GetValueOrDefault(),
                    settings.SessionId
                ),
                null when settings.ControlWorkoutType == ControlWorkoutType.Slope => TrainingScreenSettings.CreateSlopeControlWorkout(
                    routeDetail,
                    arData,
                    arRoute,
                    serverInfo,
                    settings.ControlWorkoutTargetValue.GetValueOrDefault(),
                    settings.SessionId
                ),
                null when settings.Tutorial => TrainingScreenSettings.CreateTutorial(
                    routeDetail,
                    arData,
                    arRoute,
                    settings.SessionId,
                    await rideTutorialManager.GetRideTutorialScenarioAsync(token)
                ),
                _ => TrainingScreenSettings.CreateTraining(
                    routeDetail,
                    arData,
                    arRoute,
                    serverInfo,
                    routeDetail.RouteSegments,
                    routeDetail.RouteClimbs,
                    await GetVirtualPartnersData(routeDetail.Id, token),
                    await GetPacePartnerData(routeDetail.Id),
                    settings.TrialChallengeTask,
                    settings.TeleportToUserFirebaseUid,
                    settings.SessionId,
                    await FetchFriendsListAsync(token),
                    settings.AsRideNext,
                    settings.AsLongTermChallengeStage,
                    ShouldOpenFocusMode(settings, routeDetail),
                    settings.AsRouteCreatorPreview
                )
            };
        }

        /// <summary>
        /// Resolves the same input as the ride path but runs no subscription or registration check;
        /// an event is only checked for being watchable.
        /// </summary>
        private async Task<TrainingScreenSettings> CreateWatchSettingsAsync(TrainingPrepareSettingsData settings, CancellationToken token)
        {
            ARData arData = null;
            ARRoute arRoute = null;

            // The workout detail is discarded because spectating has no workout.
            var (routeDetail, serverInfo, eventDetail, _) = await SanitizeInputAsync(settings, token);
            
            if (eventDetail != null)
            {
                await CheckEventWatchableAsync(eventDetail);
            }
            
            if (routeDetail.IsAr)
            {
                (arData, arRoute) = await FetchArDataAsync(routeDetail, false, token);
            }
            
            return TrainingScreenSettings.CreateSpectator(routeDetail, arData, arRoute, serverInfo, eventDetail, await FetchFriendsListAsync(token), settings.TeleportToUserFirebaseUid);
        }

        /// <summary>
        /// Returns the route, server info, event and workout for a request; the event and workout
        /// stay null when not requested.
        /// </summary>
        private async Task<(RouteDetail routeDetail, MultiplayerServerInfo serverInfo, EventDetail eventDetail, WorkoutDetail workoutDetail)> SanitizeInputAsync(
            TrainingPrepareSettingsData settings,
            CancellationToken token
        )
        {
            // An event fetch starts only when an event session id is given; otherwise a completed
            // task with null stands in so both tasks can be awaited together.
            var eventDetailTask = !string.IsNullOrEmpty(settings.EventSessionId)
                ? FetchEventDataAsync(settings, token)
                : Task.FromResult<EventDetail>(null);

            // A WorkoutId of 0 or below means no workout is requested.
            var workoutDetailTask = settings.WorkoutId > 0
                    ? workoutManager.GetWorkoutAsync(settings.WorkoutId, token)
                    : Task.FromResult<WorkoutDetail>(null);

            // Both fetches run concurrently; awaiting each finished task afterwards just reads its
            // result or rethrows its exception.
            await Task.WhenAll(eventDetailTask, workoutDetailTask);

            var eventData = await eventDetailTask;
            var workoutData = await workoutDetailTask;

            // A requested workout that comes back null stops the start with a workout-specific
            // exception instead of riding without it.
            if (settings.WorkoutId > 0 && workoutData == null)
            {
                throw new EnterWorkoutException(
                    FailReason.LoadWorkoutFailed,
                    "Unable to start workout, loading workout failed",
                    I18n.Workout.Get("workoutLoadFailed")
                );
            }

            // An event's route always overrides the RouteId in the settings.
            var routeId = eventData?.Route.Id ?? settings.RouteId;
            // Example: RouteId 0 with WorkoutId 12 uses the workout's recommended route, say 40;
            // with no recommended route the fixed fallback id is used. workoutData cannot be null
            // here because the check above already threw.
            if (routeId == 0 && settings.WorkoutId > 0)
            {
                routeId = workoutData.RecommendedRouteOverview?.Id ?? 93582;
            }

            // A route creator preview loads its route from the given file path and ignores
            // routeId, though routeId is still used below for route server info.
            var routeDetail = settings.AsRouteCreatorPreview
                ? await routeManager.GetCreatorPreviewRouteDetail(
                    settings.RouteCreatorPreviewFilePath,
                    token
                )
                : await FetchRouteDetailAsync(routeId);

            if (eventData?.IsMultiLap == true)
            {
                // Multi-lap events replace the route with a version expanded by the event's lap
                // data, which is expected to be present when IsMultiLap is true.
                routeDetail = routeDetail.ToMultiLapRouteDetail(eventData.Laps!);
            }

            // Tutorials get no server info; an event gets its event server info, anything else
            // gets server info for the resolved routeId.
            var serverInfo = settings.Tutorial
                ? null
                : eventData == null
                    ? await multiplayerDataManager.GetRouteInfoAsync(routeId)
                    : await multiplayerDataManager.GetEventInfoAsync(eventData);

            return (routeDetail, serverInfo, eventData, workoutData);
        }
        
        /// <summary>
        /// Tutorials skip every check. Otherwise the subscription is checked when the app config
        /// enables it, and for events the user is registered if needed before the event is checked
        /// for entry.
        /// </summary>
        private async Task CheckPermissionAsync(EventDetail eventData, TrainingPrepareSettingsData settings, CancellationToken token)
        {
            if (settings.Tutorial)
            {
                return;
            }
            
            if (AppConfig.CheckSubscription)
            {
                // Only rides without an event count as allowed while the account is paused, which
                // decides whether reverse trial free meters may be used.
                var isActivityAvailableInPausedState = IsActivityAvailableInPausedState(eventData);
                await CheckSubscriptionAsync(isActivityAvailableInPausedState);
            }

            token.ThrowIfCancellationRequested();

            if (eventData == null)
            {
                return;
            }

            if (!eventData.IsUserRegistered)
            {
                // The registration response replaces the event detail, so the entry check below
                // sees the state after registering.
                eventData = await RegisterToEventAsync(eventData, settings.Password, token);
            }

            token.ThrowIfCancellationRequested();

            await CheckEventEnterableAsync(eventData);
        }

        /// <summary>
        /// True only when there is no event.
        /// </summary>
        private static bool IsActivityAvailableInPausedState(EventDetail eventData)
        {
            return eventData == null;
        }
        
        /// <summary>
        /// Checks run in a fixed order: valid subscription returns; a device limit throws unless
        /// device checks are ignored; an active reverse trial returns; an expired subscription
        /// throws; anything else throws a generic subscription failure.
        /// </summary>
        private async Task CheckSubscriptionAsync(bool isActivityAvailableInPausedState)
        {
            var subscription = await userSubscriptionManager.GetUserSubscriptionAsync();
            // When the app config ignores the number of devices, validity is read without the
            // device check.
            var isSubscriptionValid = AppConfig.IgnoreNumberOfDevicesCheck
                ? subscription.IsValidWithoutDeviceCheck
                : subscription.IsValid;
            
            if (isSubscriptionValid)
            {
                return;
            }

            if (!subscription.DeviceAllowed && !AppConfig.IgnoreNumberOfDevicesCheck)
            {
                throw new SubscriptionDeviceNotAllowedException("Device not allowed. Probably hit limit of maximal allowed devices.");
            }

            // Reached only when the subscription is invalid and the device limit was not the
            // cause, or is ignored.
            if (await TryCheckReverseTrial(isActivityAvailableInPausedState))
            {
                return;
            }

            if (subscription.IsExpired)
            {
                throw new SubscriptionExpiredException("Expired trial/subscription is not valid for given action.");
            }

            // The subscription's string form goes into the message to help diagnose the
            // unexplained case.
            throw new EnterTrainingOrWatchException(
                FailReason.SubscriptionCheckFailed,
                $"Invalid subscription - unknown reason: {subscription}"
            );
        }

        /// <summary>
        /// A daily pass allows any activity. Free meters allow only rides without an event, and
        /// only when meters remain after preparing. Returns false when neither applies, leaving the
        /// expired or generic error to the caller.
        /// </summary>
        private async Task<bool> TryCheckReverseTrial(bool isActivityAvailableInPausedState)
        {
            if (await reverseTrialManager.TryRefreshIsInDailyPassAsync())
            {
                return true;
            }

            if (!await reverseTrialManager.TryRefreshIsInFreeMetersAsync())
            {
                return false;
            }

            if (!isActivityAvailableInPausedState)
            {
                throw new ReverseTrialNotValidActivityException();
            }

            // PrepareTraining runs before MetersAvailable is read; zero or fewer meters refuse the
            // start.
            reverseTrialManager.PrepareTraining();
            if (reverseTrialManager.MetersAvailable <= 0)
            {
                throw new ReverseTrialNoMetersAvailableException(); 
            }

            return true;
        }

        /// <summary>
        /// Returns the route only when it exists and passes its consistency check, and tells a
        /// missing route apart from bad route data in the error message.
        /// </summary>
        private async Task<RouteDetail> FetchRouteDetailAsync(int routeId)
        {
            var routeDetail = await routeManager.GetRouteDetailAsync(routeId, false);
            if (routeDetail != null && routeDetail.CheckConsistency())
            {
                return routeDetail;
            }

            if (routeDetail == null)
            {
                throw new EnterTrainingOrWatchException(
                    FailReason.RouteCheckFailed,
                    $"Route {routeId} is not downloaded", I18n.Dashboard.Get("routeDownloadFailedError"));
            }

            throw new EnterTrainingOrWatchException(
                FailReason.RouteCheckFailed,
                $"Route {routeId} does not pass validity check",
                I18n.Dashboard.Get("routeWrongDataError")
            );
        }

        /// <summary>
        /// The attempt counter allows one retry after a corrupted file. Example: attempt 0 hits a
        /// JSON error, the file is removed and the method recurses with attempt 1; a second JSON or
        /// IO error is only logged, arData stays null and the download-failed exception is thrown.
        /// </summary>
        private async Task<(ARData arData, ARRoute arRoute)> FetchArDataAsync(RouteDetail route, bool isRouteCreatorPreview, CancellationToken token, int attempt = 0)
        {
            // Cache trimming runs on every call, including the retry.
            arManager.ClearCacheByCapacity();

            Log.Info("Start GetARFileAsync...");
            var arDataFilePath = await arManager.GetARFileAsync(route, isRouteCreatorPreview, token);
            Log.Info("Finish GetARFileAsync");
            
            token.ThrowIfCancellationRequested();
          
            ARData arData = null;
            // A null or empty file path skips loading, which leads to the download-failed
            // exception below.
            if (!string.IsNullOrEmpty(arDataFilePath))
            {
                try
                {
                    Log.Info("Start LoadARData...");
                    arData = await arManager.LoadARData(arDataFilePath, token);
                    Log.Info("Finish LoadARData");
                }
                catch (Exception ex)
                {
                    // Only JSON and IO errors are treated as a corrupted file worth removing and
                    // downloading again.
                    if (ex is System.Text.Json.JsonException || ex is System.IO.IOException)
                    {
                        if (attempt < 1)
                        {
                            Log.Warn(ex, "ArData for route: {RouteId} are corrupted, file will be removed", route.Id);
                            arManager.RemoveArFile(route.Id);

                            attempt++;

                            return await FetchArDataAsync(route, isRouteCreatorPreview, token, attempt);
                        }
                        else
                        {
                            Log.Error(ex, "ArData for route: {RouteId} are corrupted and too many attempts", route.Id);
                        }
                    }
                    else if (!(ex is OperationCanceledException))
                    {
                        // Other errors are logged and swallowed, and cancellation is not logged;
                        // the token check that follows raises the cancellation when it came from
                        // this token.
                        Log.Error(ex, "LoadARData failed for route: {RouteId}", route.Id);
                    }
                }

                token.ThrowIfCancellationRequested();
            }

            ARRoute arRoute;
            if (arData != null)
            {
                // ARRoute is created out of ARData
                arRoute = await Task.Run(() => new ARRoute(arData.Route, arData.Version), token);
                
                token.ThrowIfCancellationRequested();

                Log.Info("Start FetchAvatarDataAsync...");
                // Avatar prefabs are loaded only after AR data loads, and their failure fails the
                // whole AR fetch.
                await FetchAvatarDataAsync(token);
                Log.Info("Finish FetchAvatarDataAsync");

                token.ThrowIfCancellationRequested();
            }
            else
            {
                throw new EnterTrainingOrWatchException(
                    FailReason.ArDataDownloadFailed,
                    $"Failed to download ar data for route {route.Id}",
                    I18n.Dashboard.Get("downloadArDataFailedExceptionMessage")
                );
            }

            return (arData, arRoute);
        }

        /// <summary>
        /// Loads the current user's avatar prefabs, then the default prefabs. Any failure other
        /// than cancellation ends as one AvatarDataDownloadFailed exception with the same message.
        /// </summary>
        private async Task FetchAvatarDataAsync(CancellationToken token)
        {
            try
            {
                Log.Info("Loading avatar data");
                var avatarSetup = await avatarInfoManager.GetCurrentUserAvatarSetupAsync(token);

                token.ThrowIfCancellationRequested();

                var prefabsLoaded = await assetInstanceManager.LoadPrefabsAsync(avatarSetup, true, token);
                if (!prefabsLoaded)
                {
                    // Checking the token first makes a false result caused by cancellation surface
                    // as a cancellation, not as a download failure.
                    token.ThrowIfCancellationRequested();
                    throw new EnterTrainingOrWatchException(
                        FailReason.AvatarDataDownloadFailed,
                        "Failed to download avatar data",
                        I18n.Dashboard.Get("downloadAvatarDataFailedExceptionMessage")
                    );
                }

                var defaultPrefabsLoaded = await assetInstanceManager.LoadDefaultPrefabsAsync(token);
                if (!defaultPrefabsLoaded)
                {
                    token.ThrowIfCancellationRequested();
                    throw new EnterTrainingOrWatchException(
                        FailReason.AvatarDataDownloadFailed,
                        "Failed to download avatar data",
                        I18n.Dashboard.Get("downloadAvatarDataFailedExceptionMessage")
                    );
                }
            }
            catch (Exception ex)
            {
                // Cancellation passes through unchanged; the exceptions thrown inside the try are
                // also caught here and replaced by an identical one.
                if (ex is OperationCanceledException)
                {
                    throw;
                }

                throw new EnterTrainingOrWatchException(
                    FailReason.AvatarDataDownloadFailed,
                    "Failed to download avatar data",
                    I18n.Dashboard.Get("downloadAvatarDataFailedExceptionMessage")
                );
            }
        }

        private async Task<EventDetail> FetchEventDataAsync(TrainingPrepareSettingsData settings,
            CancellationToken ct)
        {
            // Repeats the caller's guard, so a missing session id gives null rather than a
            // request.
            if (string.IsNullOrEmpty(settings.EventSessionId))
            {
                return null;
            }

            EventDetail eventData;

            try
            {
                eventData = await eventManager.GetFreshEventDetailAsync(settings.EventSessionId, ct);
            }
            catch
            {
                throw new EnterTrainingOrWatchException(
                    FailReason.OnlineRaceCheckFailed,
                    $"Failed to refresh event data before start. [ID: {settings.EventSessionId}]",
                    I18n.Dashboard.Get("onlineRaceDataDownloadFailedErrorMessage")
                );
            }

            ct.ThrowIfCancellationRequested();

            // A null result is treated the same way as a failed request.
            if (eventData == null)
            {
                throw new EnterTrainingOrWatchException(
                    FailReason.OnlineRaceCheckFailed,
                    $"Failed to refresh event data before start. [ID: {settings.EventSessionId}]",
                    I18n.Dashboard.Get("onlineRaceDataDownloadFailedErrorMessage")
                );
            }

            return eventData;
        }

        private async Task<List<VirtualPartnerRiderDefinition>> GetVirtualPartnersData(
            int routeId,
            CancellationToken token
        )
        {
            // The local PersonalBestVirtualRider setting is passed to decide whether a personal
            // best partner is included.
            var pbVpEnabled = userSettingsManager.GetLocalSettings().PersonalBestVirtualRider;
            return await virtualPartnerManager.GetVirtualPartnerRiderDefinitions(routeId, pbVpEnabled, token);
        }

        /// <summary>
        /// Returns null when no pace partners are configured or the route has no passes, an empty
        /// list when anything throws, and otherwise one definition per configured partner.
        /// </summary>
        private async Task<List<PacePartnerRiderDefinition>> GetPacePartnerData(int routeId)
        {
            try
            {
                var ppSettings = userSettingsManager.GetRemoteSettings().PacePartners;
                if (ppSettings == null || ppSettings.Length == 0)
                {
                    return null;
                }

                // The bike type string chooses which pass table the route manager returns.
                var bikeType = userAvatarManager.HasRoadBike() ? "road" : "timetrial";

                var user = await userProfileManager.GetUserAsync();

                var passTable = await routeManager.GetPacePartnersAsync(routeId, bikeType, user);

                if (passTable.IsEmpty)
                {
                    Log.Warn("Table of pace partner passes for route {RouteId} contains no passes", routeId);
                    return null;
                }

                // Each configured entry supplies its W/kg and distance; the user's FTP and weight
                // and the shared pass table are added.
                var ppDefinitions = ppSettings
                    .Select(x => new PacePartnerRiderDefinition(x.wkg, x.distance, user.Ftp, user.Weight, passTable))
                    .ToList();

                // Passes are downloaded one at a time; a partner without a matching pass or with a
                // failed download is logged and stays in the list with no initial pass set.
                foreach (var pp in ppDefinitions)
                {
                    var passInfo = passTable.GetClosestPass(pp.Wkg);
                    if (passInfo == null)
                    {
                        Log.Warn(
                            "Failed to find closest pass for pace partner with {Wkg}, out of options {WkgOptions}",
                            pp.Wkg,
                            string.Join(",", passTable.Passes.Select(x => $"{x.WeightedPower:0.0}"))
                        );
                        continue;
                    }

                    var pass = await routeManager.FetchPacePartnerPassAsync(passInfo.TimeseriesUrl);
                    if (pass == null)
                    {
                        Log.Warn("Failed to download pass for pace rider {Url}", passInfo.TimeseriesUrl);
                        continue;
                    }
                    
                    pp.SetInitialPass(pass);
                }

                return ppDefinitions;
            }
            catch (Exception e)
            {
                // Any failure, including in the per-partner downloads, drops every pace partner
                // for this ride instead of failing the start.
                Log.Error(e, "Getting pace partner passes for route {RouteId} failed", routeId);
                return new List<PacePartnerRiderDefinition>();
            }
        }

        /// <summary>
        /// Checks run in order: the event must still accept entry, server time must be
        /// synchronized, and smart-trainer-only events need a resistance controller.
        /// </summary>
        private async Task CheckEventEnterableAsync(EventDetail eventData)
        {
            if (!eventData.IsEnterable)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailed,
                    $"The event is no more enterable. Event: {eventData.EventId}, Session: {eventData.Id}, User: {CurrentUser.FirebaseUid}",
                    I18n.Get("EventJoinErrorMessage"));
            }

            await CheckTimeSynchronizationAsync();

            // A missing bike device set counts as having no smart trainer.
            var hasSmartTrainer = deviceSetManager.BikeDeviceSet?.ResistanceController != null;
            if (eventData.IsOnlySmartTrainers && !hasSmartTrainer)
            {
                throw new EnterTrainingOrWatchException(
                    FailReason.OnlineRaceCheckFailedSmartTrainer,
                    "Smart trainer is required for given online race " + eventData.Id,
                    I18n.Dashboard.Get("onlineRaceRequiresSmartTrainerWarn")
                );
            }
        }

        /// <summary>
        /// Like the entry check but without the smart trainer requirement, and with a different
        /// fail reason.
        /// </summary>
        private async Task CheckEventWatchableAsync(EventDetail eventData)
        {
            if (!eventData.IsWatchable)
            {
                throw new EnterTrainingOrWatchException(FailReason.OnlineRaceCheckFailedRiderFinished,
                    $"The event is no more watchable. Event: {eventData.EventId}, Session: {eventData.Id}, User: {CurrentUser.FirebaseUid}",
                    I18n.Get("EventJoinErrorMessage"));
            }

            await CheckTimeSynchronizationAsync();
        }

        /// <summary>
        /// Makes one synchronization attempt when time is not yet synchronized and throws if it
        /// still is not.
        /// </summary>
        private async Task CheckTimeSynchronizationAsync()
        {
            if (serverDateTimeProvider.ServerTimeSynchronized)
            {
                return;
            }

            Log.Warn("Server time not synchronized, try to synchronize before start event.");
            await serverDateTimeProvider.SynchronizeServerTimeAsync();

            if (!serverDateTimeProvider.ServerTimeSynchronized)
            {
                Log.Error("Failed to synchronize server time before event started.");
                throw new EnterTrainingOrWatchException(
                    FailReason.OnlineRaceCheckFailed,
                    "Server time not synchronized.",
                    I18n.Other.Get("netMultiplayerConnectionFail")
                );
            }
        }

        /// <summary>
        /// Registers the user with the given password and returns the event detail from the
        /// response.
        /// </summary>
        private async Task<EventDetail> RegisterToEventAsync(EventDetail eventData, string eventPassword,
            CancellationToken token)
        {
            try
            {
                if (eventData.IsPasswordSecured && string.IsNullOrEmpty(eventPassword))
                {
                    // Thrown inside the try, so it is caught below and reported with the generic
                    // registration failure message, not the wrong-password one.
                    throw new Exception("Password required");
                }
                
                return await eventManager.RegisterAsync(eventData.Id, eventPassword, ct: token);
            }
            catch (Exception e)
            {
                // Only an API gateway validation error whose code is the string "401" gets the
                // wrong-password message.
                if (e is ApiGatewayValidationException
                    {
                        Error: { } apiGatewayValidationError
                    }
                    && apiGatewayValidationError.Code == "401"
                   )
                {
                    throw new EnterTrainingOrWatchException(FailReason.RegistrationFailed,
                        $"User [{CurrentUser.FirebaseUid}] failed to register to event {eventData.Id}",
                        I18n.Dashboard.Get("onlineRaceRegistrationWrongPassword"));
                }
                
                throw new EnterTrainingOrWatchException(FailReason.RegistrationFailed,
                    $"User [{CurrentUser.FirebaseUid}] failed to register to event {eventData.Id}",
                    I18n.Dashboard.Get("onlineRaceUserNotRegistrationFailed"));
            }
        }

        /// <summary>
        /// Any failure yields an empty list, so the ride still starts without friends.
        /// </summary>
        private async Task<IReadOnlyList<FriendData>> FetchFriendsListAsync(CancellationToken ct = default)
        {
            try
            {
                return await friendsManager.GetAllFriendsAsync(ct);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to fetch friends list");
                return new List<FriendData>();
            }
        }
        
        /// <summary>
        /// An explicit FocusMode request wins and video routes never open in focus mode. Otherwise
        /// focus mode opens unless the MapView flag reads true. Example: FocusMode false, not a
        /// video route, MapView false gives true.
        /// </summary>
        private bool ShouldOpenFocusMode(TrainingPrepareSettingsData settings, RouteDetail routeDetail)
        {
            if (settings.FocusMode)
            {
                return true;
            }

            if (routeDetail.IsVideoRoute)
            {
                return false;
            }
            
            return featureFlagManager?.GetBool(FeatureFlag.MapView, false) != true;
        }
    }
}
