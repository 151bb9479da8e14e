// Stand-in for the maker's BFF client library (client interfaces, their implementations and the factory):
// each call is one request to BffUrlHost; see PATHS.md for the paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Model.Content;
using ArApp.Bff.Model.Requests;
using ArApp.Bff.Model.Response;
using ArApp.Bff.Model.Response.RouteSegments;
using ArApp.Bff.Model.Response.TrialChallenge;
using ArApp.Bff.Model.Response.UserStatistics;

namespace ArApp.Bff.Client
{
    public interface IBffActivityClient
    {
        Task<ActivityUploadContractData> GetActivitySignedUrlAsync(DateTime uploadEndTime, CancellationToken ct = default);
        Task<string> GetActivityMediaSignedUrlAsync(string activitySessionId, string snapshotType, CancellationToken ct = default);
        Task<List<string>> GetActivityMediaUrlsAsync(string activitySessionId, CancellationToken ct = default);
        Task PersistActivityMediaAsync(string activityId, string activitySessionId, IEnumerable<string> mediaNames, CancellationToken ct = default);
        Task<VirtualPartnerActivityContractData> GetVirtualPartnerActivityAsync(string activityId, CancellationToken ct = default);
    }

    internal class BffActivityClient : BffClientBase, IBffActivityClient
    {
        public BffActivityClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<VirtualPartnerActivityContractData> GetVirtualPartnerActivityAsync(string activityId, CancellationToken ct = default) => Get<VirtualPartnerActivityContractData>($"activities/{Seg(activityId)}/virtual-partner", ct);
        public Task<ActivityUploadContractData> GetActivitySignedUrlAsync(DateTime uploadEndTime, CancellationToken ct = default) => Get<ActivityUploadContractData>("activities/signed-url", ct, new { uploadEndTime });
        public Task<string> GetActivityMediaSignedUrlAsync(string activitySessionId, string snapshotType, CancellationToken ct = default) => Get<string>($"activities/{Seg(activitySessionId)}/media/signed-url", ct, new { snapshotType });
        public Task<List<string>> GetActivityMediaUrlsAsync(string activitySessionId, CancellationToken ct = default) => Get<List<string>>($"activities/{Seg(activitySessionId)}/media", ct);
        public Task PersistActivityMediaAsync(string activityId, string activitySessionId, IEnumerable<string> mediaNames, CancellationToken ct = default) => Post($"activities/{Seg(activityId)}/media", new { activitySessionId, mediaNames }, ct);
    }

    public interface IBffContentClient
    {
        Task<IContentContainerContractData> GetContentContainerAsync(ContentAddress address, bool forceLoad = false, CancellationToken ct = default);
        Task<List<IContentContainerContractData>> LoadMoreAsync(ContentAddress address, int limit, int? offset = null, string token = null, CancellationToken ct = default);
        Task<NewContentContractData<RouteContractData>> GetNewRoutesAsync(int? limit = null, CancellationToken ct = default);
        Task<NewContentContractData<WorkoutContractData>> GetNewWorkoutsAsync(int? limit = null, CancellationToken ct = default);
        Task<NewContentContractData<ChallengeContractData>> GetNewChallengesAsync(int? limit = null, CancellationToken ct = default);
        Task<NewContentContractData<EventContractData>> GetNewEventsAsync(int? limit = null, CancellationToken ct = default);
        Task<NewContentContractData<string>> GetNewAvatarPartIdsAsync(int? limit = null, CancellationToken ct = default);
        Task<NewContentContractData<TrainingPlanContractData>> GetNewTrainingPlansAsync(int? limit = null, CancellationToken ct = default);
    }

    internal class BffContentClient : BffClientBase, IBffContentClient
    {
        public BffContentClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<IContentContainerContractData> GetContentContainerAsync(ContentAddress address, bool forceLoad = false, CancellationToken ct = default) => Get<IContentContainerContractData>("content", ct, Query(address, ("forceLoad", forceLoad ? "true" : null)));
        public Task<List<IContentContainerContractData>> LoadMoreAsync(ContentAddress address, int limit, int? offset = null, string token = null, CancellationToken ct = default) => Get<List<IContentContainerContractData>>("content/load-more", ct, Query(address, ("limit", limit.ToString()), ("offset", offset?.ToString()), ("token", token)));
        public Task<NewContentContractData<RouteContractData>> GetNewRoutesAsync(int? limit = null, CancellationToken ct = default) => Get<NewContentContractData<RouteContractData>>("content/new/routes", ct, new { limit });
        public Task<NewContentContractData<WorkoutContractData>> GetNewWorkoutsAsync(int? limit = null, CancellationToken ct = default) => Get<NewContentContractData<WorkoutContractData>>("content/new/workouts", ct, new { limit });
        public Task<NewContentContractData<ChallengeContractData>> GetNewChallengesAsync(int? limit = null, CancellationToken ct = default) => Get<NewContentContractData<ChallengeContractData>>("content/new/challenges", ct, new { limit });
        public Task<NewContentContractData<EventContractData>> GetNewEventsAsync(int? limit = null, CancellationToken ct = default) => Get<NewContentContractData<EventContractData>>("content/new/events", ct, new { limit });
        public Task<NewContentContractData<string>> GetNewAvatarPartIdsAsync(int? limit = null, CancellationToken ct = default) => Get<NewContentContractData<string>>("content/new/avatar-parts", ct, new { limit });
        public Task<NewContentContractData<TrainingPlanContractData>> GetNewTrainingPlansAsync(int? limit = null, CancellationToken ct = default) => Get<NewContentContractData<TrainingPlanContractData>>("content/new/training-plans", ct, new { limit });

        private static Dictionary<string, string> Query(ContentAddress address, params (string Key, string Value)[] extra)
        {
            var query = new Dictionary<string, string> { ["path"] = address.Path };
            foreach (var p in address.Parameters ?? new Dictionary<string, string>()) query[p.Key] = p.Value;
            foreach (var (key, value) in extra) query[key] = value;
            return query;
        }
    }

    public interface IBffEventsClient
    {
        Task<List<EventContractData>> GetEventsAsync(GetEventsContentType content, int offset, int limit, CancellationToken ct = default);
        Task<EventDetailContractData> GetEventAsync(string eventId, bool refreshSchedule = false, CancellationToken ct = default);
        Task<List<EventRiderData>> GetEventStartListAsync(string eventId, CancellationToken ct = default);
        Task<EventDetailContractData> RegisterToEventAsync(string eventId, string passphrase = null, CancellationToken ct = default);
        Task<EventDetailContractData> UnregisterFromEventAsync(string eventId, CancellationToken ct = default);
        Task<List<EventInvitationContractData>> GetEventInvitationsAsync(int offset, int limit, CancellationToken ct = default);
        Task<EventInvitationDetailContractData> GetEventInvitationAsync(string invitationId, CancellationToken ct = default);
        Task<int> GetEventInvitationsCountAsync(CancellationToken ct = default);
        Task<bool> RejectEventInvitationAsync(string invitationId, CancellationToken ct = default);
    }

    internal class BffEventsClient : BffClientBase, IBffEventsClient
    {
        public BffEventsClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<List<EventContractData>> GetEventsAsync(GetEventsContentType content, int offset, int limit, CancellationToken ct = default) => Get<List<EventContractData>>("events", ct, new { content, offset, limit });
        public Task<EventDetailContractData> GetEventAsync(string eventId, bool refreshSchedule = false, CancellationToken ct = default) => Get<EventDetailContractData>($"events/{Seg(eventId)}", ct, new { refreshSchedule });
        public Task<List<EventRiderData>> GetEventStartListAsync(string eventId, CancellationToken ct = default) => Get<List<EventRiderData>>($"events/{Seg(eventId)}/start-list", ct);
        public Task<EventDetailContractData> RegisterToEventAsync(string eventId, string passphrase = null, CancellationToken ct = default) => Post<EventDetailContractData>($"events/{Seg(eventId)}/registration", new { passphrase }, ct);
        public Task<EventDetailContractData> UnregisterFromEventAsync(string eventId, CancellationToken ct = default) => Delete<EventDetailContractData>($"events/{Seg(eventId)}/registration", ct);
        public Task<List<EventInvitationContractData>> GetEventInvitationsAsync(int offset, int limit, CancellationToken ct = default) => Get<List<EventInvitationContractData>>("events/invitations", ct, new { offset, limit });
        public Task<EventInvitationDetailContractData> GetEventInvitationAsync(string invitationId, CancellationToken ct = default) => Get<EventInvitationDetailContractData>($"events/invitations/{Seg(invitationId)}", ct);
        public Task<int> GetEventInvitationsCountAsync(CancellationToken ct = default) => Get<int>("events/invitations/count", ct);
        public Task<bool> RejectEventInvitationAsync(string invitationId, CancellationToken ct = default) => Post<bool>($"events/invitations/{Seg(invitationId)}/reject", null, ct);
    }

    public interface IBffFeatureFlagClient
    {
        Task<Dictionary<string, object>> GetAll(List<FeatureFlagContext> contexts, CancellationToken ct = default);
        Task<T> Get<T>(FeatureFlagBff flag, List<FeatureFlagContext> contexts, T defaultValue, CancellationToken ct = default);
    }

    internal class BffFeatureFlagClient : BffClientBase, IBffFeatureFlagClient
    {
        public BffFeatureFlagClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<Dictionary<string, object>> GetAll(List<FeatureFlagContext> contexts, CancellationToken ct = default) => Post<Dictionary<string, object>>("feature-flags", new { contexts }, ct);
        public Task<T> Get<T>(FeatureFlagBff flag, List<FeatureFlagContext> contexts, T defaultValue, CancellationToken ct = default) => Post<T>($"feature-flags/{Seg(flag.Flag)}", new { contexts, defaultValue }, ct);
    }

    public interface IBffFeaturedClient
    {
        Task<List<FeaturedTilesContractData>> GetHomeFeaturedSwimlaneAsync(CancellationToken ct = default);
        Task<List<FeaturedTilesContractData>> GetWorkoutsFeaturedSwimlaneAsync(CancellationToken ct = default);
    }

    internal class BffFeaturedClient : BffClientBase, IBffFeaturedClient
    {
        public BffFeaturedClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<List<FeaturedTilesContractData>> GetHomeFeaturedSwimlaneAsync(CancellationToken ct = default) => Get<List<FeaturedTilesContractData>>("featured/home", ct);
        public Task<List<FeaturedTilesContractData>> GetWorkoutsFeaturedSwimlaneAsync(CancellationToken ct = default) => Get<List<FeaturedTilesContractData>>("featured/workouts", ct);
    }

    public interface IBffFriendsClient
    {
        Task SendFriendRequestAsync(string toFirebaseUid, CancellationToken ct = default);
        Task<FriendContractData> AcceptFriendRequestAsync(string requestId, CancellationToken ct = default);
        Task RejectFriendRequestAsync(string requestId, CancellationToken ct = default);
        Task<FriendContractData> GetFriendAsync(string friendUid, CancellationToken ct = default);
        Task<FriendsCountContractData> GetFriendsCountAsync(CancellationToken ct = default);
        Task<List<FriendContractData>> GetFriendsAsync(int offset, int limit, CancellationToken ct = default);
    }

    internal class BffFriendsClient : BffClientBase, IBffFriendsClient
    {
        public BffFriendsClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task SendFriendRequestAsync(string toFirebaseUid, CancellationToken ct = default) => Post("friends/requests", new { toFirebaseUid }, ct);
        public Task<FriendContractData> AcceptFriendRequestAsync(string requestId, CancellationToken ct = default) => Post<FriendContractData>($"friends/requests/{Seg(requestId)}/accept", null, ct);
        public Task RejectFriendRequestAsync(string requestId, CancellationToken ct = default) => Post($"friends/requests/{Seg(requestId)}/reject", null, ct);
        public Task<FriendContractData> GetFriendAsync(string friendUid, CancellationToken ct = default) => Get<FriendContractData>($"friends/{Seg(friendUid)}", ct);
        public Task<FriendsCountContractData> GetFriendsCountAsync(CancellationToken ct = default) => Get<FriendsCountContractData>("friends/count", ct);
        public Task<List<FriendContractData>> GetFriendsAsync(int offset, int limit, CancellationToken ct = default) => Get<List<FriendContractData>>("friends", ct, new { offset, limit });
    }

    public interface IBffGlobalChallengeClient
    {
        Task<GlobalChallengeContractData> GetAsync(CancellationToken ct = default);
        Task RegisterAsync(CancellationToken ct = default);
        Task ClaimRewardsAsync(CancellationToken ct = default);
        Task<GlobalChallengeLeaderboardContractData> GetLeaderboardAsync(bool friendsOnly, CancellationToken ct = default);
    }

    internal class BffGlobalChallengeClient : BffClientBase, IBffGlobalChallengeClient
    {
        public BffGlobalChallengeClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<GlobalChallengeContractData> GetAsync(CancellationToken ct = default) => Get<GlobalChallengeContractData>("global-challenge", ct);
        public Task RegisterAsync(CancellationToken ct = default) => Post("global-challenge/registration", null, ct);
        public Task ClaimRewardsAsync(CancellationToken ct = default) => Post("global-challenge/rewards/claim", null, ct);
        public Task<GlobalChallengeLeaderboardContractData> GetLeaderboardAsync(bool friendsOnly, CancellationToken ct = default) => Get<GlobalChallengeLeaderboardContractData>("global-challenge/leaderboard", ct, new { friendsOnly });
    }

    public interface IBffLongTermChallengeClient
    {
        Task<LongTermChallengeContractData> GetAsync(CancellationToken ct = default);
    }

    internal class BffLongTermChallengeClient : BffClientBase, IBffLongTermChallengeClient
    {
        public BffLongTermChallengeClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<LongTermChallengeContractData> GetAsync(CancellationToken ct = default) => Get<LongTermChallengeContractData>("long-term-challenge", ct);
    }

    public interface IBffMiscClient
    {
        Task<List<SettingsHintContractData>> GetSettingsHintsAsync(CancellationToken ct = default);
        Task<List<WhatsNewContractData>> GetWhatsNewAsync(string version, CancellationToken ct = default);
    }

    internal class BffMiscClient : BffClientBase, IBffMiscClient
    {
        public BffMiscClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<List<SettingsHintContractData>> GetSettingsHintsAsync(CancellationToken ct = default) => Get<List<SettingsHintContractData>>("misc/settings-hints", ct);
        public Task<List<WhatsNewContractData>> GetWhatsNewAsync(string version, CancellationToken ct = default) => Get<List<WhatsNewContractData>>("misc/whats-new", ct, new { version });
    }

    public interface IBffMultiplayerDataClient
    {
        Task<MultiplayerEndpointContractData> GetMultiplayerEventEndpoint(string eventId, CancellationToken ct = default);
        Task<MultiplayerEndpointContractData> GetMultiplayerRouteEndpoint(int routeId, CancellationToken ct = default);
    }

    internal class BffMultiplayerDataClient : BffClientBase, IBffMultiplayerDataClient
    {
        public BffMultiplayerDataClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<MultiplayerEndpointContractData> GetMultiplayerEventEndpoint(string eventId, CancellationToken ct = default) => Get<MultiplayerEndpointContractData>($"multiplayer/events/{Seg(eventId)}/endpoint", ct);
        public Task<MultiplayerEndpointContractData> GetMultiplayerRouteEndpoint(int routeId, CancellationToken ct = default) => Get<MultiplayerEndpointContractData>($"multiplayer/routes/{routeId}/endpoint", ct);
    }

    public interface IBffQuestsClient
    {
        Task<List<QuestContractData>> GetQuestsAsync(CancellationToken ct = default);
        Task ClaimTheQuestAsync(string questId, CancellationToken ct = default);
    }

    internal class BffQuestsClient : BffClientBase, IBffQuestsClient
    {
        public BffQuestsClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<List<QuestContractData>> GetQuestsAsync(CancellationToken ct = default) => Get<List<QuestContractData>>("quests", ct);
        public Task ClaimTheQuestAsync(string questId, CancellationToken ct = default) => Post($"quests/{Seg(questId)}/claim", null, ct);
    }

    public interface IBffRateBoxClient
    {
        Task<RateboxInfoModel> GetRateBoxInfo(CancellationToken ct = default);
        Task<RateboxInfoModel> RateBoxRating(RateBoxRatingRequestBody rating, CancellationToken ct = default);
    }

    internal class BffRateBoxClient : BffClientBase, IBffRateBoxClient
    {
        public BffRateBoxClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<RateboxInfoModel> GetRateBoxInfo(CancellationToken ct = default) => Get<RateboxInfoModel>("ratebox", ct);
        public Task<RateboxInfoModel> RateBoxRating(RateBoxRatingRequestBody rating, CancellationToken ct = default) => Post<RateboxInfoModel>("ratebox/rating", rating, ct);
    }

    public interface IBffRecommendationClient
    {
        Task<RideNextRecommendationContractData> GetRideNextRecommendationAsync(int routeId, CancellationToken ct = default);
        Task SetDetailViewAsync(string itemId, string recommendationId = null, int? durationSeconds = null, double? timestamp = null, CancellationToken ct = default);
        Task SetViewPortAsync(string itemId, double viewPort, string sessionId, string recommendationId = null, double? timestamp = null, CancellationToken ct = default);
    }

    internal class BffRecommendationClient : BffClientBase, IBffRecommendationClient
    {
        public BffRecommendationClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<RideNextRecommendationContractData> GetRideNextRecommendationAsync(int routeId, CancellationToken ct = default) => Get<RideNextRecommendationContractData>("recommendations/ride-next", ct, new { routeId });
        public Task SetDetailViewAsync(string itemId, string recommendationId = null, int? durationSeconds = null, double? timestamp = null, CancellationToken ct = default) => Post("recommendations/interactions/detail-view", new { itemId, recommendationId, durationSeconds, timestamp }, ct);
        public Task SetViewPortAsync(string itemId, double viewPort, string sessionId, string recommendationId = null, double? timestamp = null, CancellationToken ct = default) => Post("recommendations/interactions/view-port", new { itemId, viewPort, sessionId, recommendationId, timestamp }, ct);
    }

    public interface IBffRoutesClient
    {
        Task<List<RouteContractData>> GetRoutesAsync(string ids, CancellationToken ct = default);
        Task<RouteDetailContractData> GetRouteDetailAsync(string routeId, CancellationToken ct = default);
        Task<List<TagsContractData>> GetRouteTagsAsync(CancellationToken ct = default);
        Task<List<string>> GetCountriesHavingRoutesAsync(CancellationToken ct = default);
        Task RateRouteAsync(string routeId, int rating, CancellationToken ct = default);
        Task<SearchResultContractData> SearchRoutesAsync(string searchTerm, double? minDistance, double? maxDistance, double? minAscended, double? maxAscended,
            double? minEta, double? maxEta, double? minMaxSlope, double? maxMaxSlope, double? minAvgSlope, double? maxAvgSlope,
            double? minLatitude, double? maxLatitude, double? minLongitude, double? maxLongitude, string createdBy, string countries, string tags,
            bool? multiLapOnly, string inCollectionSlug, string contentSource, bool? createdByFriends, bool? createdByMe, bool? includeNonAR,
            bool? searchForWorkout, int? skip, int? take, string sortBy, string sortOrder, CancellationToken ct = default);
        Task<List<RouteContractData>> SearchRoutesAsync(string searchTerm, double? minDistance, double? maxDistance, double? minAscended, double? maxAscended,
            string countries, string tags, int? skip = null, int? take = null, CancellationToken ct = default);
        Task<List<RouteCollectionContractData>> GetRouteCollectionsAsync(CancellationToken ct = default);
        Task<List<RouteCollectionContractData>> GetGlobalRouteCollectionsAsync(CancellationToken ct = default);
        Task<RouteCollectionDetailContractData> GetRouteCollectionDetailAsync(string slug, int? offset, int? limit, string sortKey, string sortOrder, CancellationToken ct = default);
        Task AddRouteToCollectionAsync(string slug, string routeId, CancellationToken ct = default);
        Task RemoveRouteFromCollectionAsync(string slug, string routeId, CancellationToken ct = default);
        Task<List<RouteSegmentInfoContractData>> GetRouteSegmentsAsync(string routeId, string bikeType, double weight, double ftp, CancellationToken ct = default);
        Task<RouteSegmentExpectedResultContractData> GetRouteSegmentExpectedResultAsync(string segmentId, double timeOnSegment, bool includeLeaderboards = false, CancellationToken ct = default);
        Task<List<RouteSegmentTrophyContractData>> GetRouteSegmentsTrophiesAsync(int? offset, int? limit, CancellationToken ct = default);
        Task<PacePartnerContractData> GetPacePartnerDataAsync(string routeId, string bikeType, double weight, CancellationToken ct = default);
        Task<VirtualPartnersContractData> GetVirtualPartnersAsync(string routeId, string searchString, float? weightedPower, bool includePersonalBest, int? limit, int? offset, CancellationToken ct = default);
    }

    internal class BffRoutesClient : BffClientBase, IBffRoutesClient
    {
        public BffRoutesClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<List<RouteContractData>> GetRoutesAsync(string ids, CancellationToken ct = default) => Get<List<RouteContractData>>("routes", ct, new { ids });
        public Task<RouteDetailContractData> GetRouteDetailAsync(string routeId, CancellationToken ct = default) => Get<RouteDetailContractData>($"routes/{Seg(routeId)}", ct);
        public Task<List<TagsContractData>> GetRouteTagsAsync(CancellationToken ct = default) => Get<List<TagsContractData>>("routes/tags", ct);
        public Task<List<string>> GetCountriesHavingRoutesAsync(CancellationToken ct = default) => Get<List<string>>("routes/countries", ct);
        public Task RateRouteAsync(string routeId, int rating, CancellationToken ct = default) => Post($"routes/{Seg(routeId)}/rating", new { rating }, ct);
        public Task<SearchResultContractData> SearchRoutesAsync(string searchTerm, double? minDistance, double? maxDistance, double? minAscended, double? maxAscended,
            double? minEta, double? maxEta, double? minMaxSlope, double? maxMaxSlope, double? minAvgSlope, double? maxAvgSlope,
            double? minLatitude, double? maxLatitude, double? minLongitude, double? maxLongitude, string createdBy, string countries, string tags,
            bool? multiLapOnly, string inCollectionSlug, string contentSource, bool? createdByFriends, bool? createdByMe, bool? includeNonAR,
            bool? searchForWorkout, int? skip, int? take, string sortBy, string sortOrder, CancellationToken ct = default) =>
            Get<SearchResultContractData>("routes/search", ct, new { searchTerm, minDistance, maxDistance, minAscended, maxAscended, minEta, maxEta, minMaxSlope, maxMaxSlope,
                minAvgSlope, maxAvgSlope, minLatitude, maxLatitude, minLongitude, maxLongitude, createdBy, countries, tags, multiLapOnly, inCollectionSlug, contentSource,
                createdByFriends, createdByMe, includeNonAR, searchForWorkout, skip, take, sortBy, sortOrder });
        public Task<List<RouteContractData>> SearchRoutesAsync(string searchTerm, double? minDistance, double? maxDistance, double? minAscended, double? maxAscended,
            string countries, string tags, int? skip = null, int? take = null, CancellationToken ct = default) =>
            Get<List<RouteContractData>>("routes/search/list", ct, new { searchTerm, minDistance, maxDistance, minAscended, maxAscended, countries, tags, skip, take });
        public Task<List<RouteCollectionContractData>> GetRouteCollectionsAsync(CancellationToken ct = default) => Get<List<RouteCollectionContractData>>("routes/collections", ct);
        public Task<List<RouteCollectionContractData>> GetGlobalRouteCollectionsAsync(CancellationToken ct = default) => Get<List<RouteCollectionContractData>>("routes/collections/global", ct);
        public Task<RouteCollectionDetailContractData> GetRouteCollectionDetailAsync(string slug, int? offset, int? limit, string sortKey, string sortOrder, CancellationToken ct = default) => Get<RouteCollectionDetailContractData>($"routes/collections/{Seg(slug)}", ct, new { offset, limit, sortKey, sortOrder });
        public Task AddRouteToCollectionAsync(string slug, string routeId, CancellationToken ct = default) => Post($"routes/collections/{Seg(slug)}/routes", new { routeId }, ct);
        public Task RemoveRouteFromCollectionAsync(string slug, string routeId, CancellationToken ct = default) => Delete($"routes/collections/{Seg(slug)}/routes/{Seg(routeId)}", ct);
        public Task<List<RouteSegmentInfoContractData>> GetRouteSegmentsAsync(string routeId, string bikeType, double weight, double ftp, CancellationToken ct = default) => Get<List<RouteSegmentInfoContractData>>($"routes/{Seg(routeId)}/segments", ct, new { bikeType, weight, ftp });
        public Task<RouteSegmentExpectedResultContractData> GetRouteSegmentExpectedResultAsync(string segmentId, double timeOnSegment, bool includeLeaderboards = false, CancellationToken ct = default) => Get<RouteSegmentExpectedResultContractData>($"routes/segments/{Seg(segmentId)}/expected-result", ct, new { timeOnSegment, includeLeaderboards });
        public Task<List<RouteSegmentTrophyContractData>> GetRouteSegmentsTrophiesAsync(int? offset, int? limit, CancellationToken ct = default) => Get<List<RouteSegmentTrophyContractData>>("routes/segments/trophies", ct, new { offset, limit });
        public Task<PacePartnerContractData> GetPacePartnerDataAsync(string routeId, string bikeType, double weight, CancellationToken ct = default) => Get<PacePartnerContractData>($"routes/{Seg(routeId)}/pace-partners", ct, new { bikeType, weight });
        public Task<VirtualPartnersContractData> GetVirtualPartnersAsync(string routeId, string searchString, float? weightedPower, bool includePersonalBest, int? limit, int? offset, CancellationToken ct = default) => Get<VirtualPartnersContractData>($"routes/{Seg(routeId)}/virtual-partners", ct, new { searchString, weightedPower, includePersonalBest, limit, offset });
    }

    public interface IBffSpotlightClient
    {
        Task<SpotlightContractData> GetSpotlightDataAsync(CancellationToken ct = default);
        Task<SpotlightSwimlaneContractData> GetSpotlightSwimlaneDataAsync(CancellationToken ct = default);
        Task<List<ChallengeContractData>> GetSpotlightChallengesAsync(CancellationToken ct = default);
        Task<List<RouteContractData>> GetSpotlightRoutesAsync(CancellationToken ct = default);
        Task<List<EventContractData>> GetSpotlightEventsAsync(CancellationToken ct = default);
        Task<List<WorkoutContractData>> GetSpotlightWorkoutsAsync(CancellationToken ct = default);
        Task<List<TrainingPlanContractData>> GetSpotlightTrainingPlansAsync(CancellationToken ct = default);
        Task<List<SpotlightRewardContractData>> GetSpotlightRewardsAsync(CancellationToken ct = default);
    }

    internal class BffSpotlightClient : BffClientBase, IBffSpotlightClient
    {
        public BffSpotlightClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<SpotlightContractData> GetSpotlightDataAsync(CancellationToken ct = default) => Get<SpotlightContractData>("spotlight", ct);
        public Task<SpotlightSwimlaneContractData> GetSpotlightSwimlaneDataAsync(CancellationToken ct = default) => Get<SpotlightSwimlaneContractData>("spotlight/swimlane", ct);
        public Task<List<ChallengeContractData>> GetSpotlightChallengesAsync(CancellationToken ct = default) => Get<List<ChallengeContractData>>("spotlight/challenges", ct);
        public Task<List<RouteContractData>> GetSpotlightRoutesAsync(CancellationToken ct = default) => Get<List<RouteContractData>>("spotlight/routes", ct);
        public Task<List<EventContractData>> GetSpotlightEventsAsync(CancellationToken ct = default) => Get<List<EventContractData>>("spotlight/events", ct);
        public Task<List<WorkoutContractData>> GetSpotlightWorkoutsAsync(CancellationToken ct = default) => Get<List<WorkoutContractData>>("spotlight/workouts", ct);
        public Task<List<TrainingPlanContractData>> GetSpotlightTrainingPlansAsync(CancellationToken ct = default) => Get<List<TrainingPlanContractData>>("spotlight/training-plans", ct);
        public Task<List<SpotlightRewardContractData>> GetSpotlightRewardsAsync(CancellationToken ct = default) => Get<List<SpotlightRewardContractData>>("spotlight/rewards", ct);
    }

    public interface IBffTrainingCalendarClient
    {
        Task<TrainingCalendarPlannedEntriesContractData> GetCurrentDayPlannedEntries(CancellationToken ct = default);
    }

    internal class BffTrainingCalendarClient : BffClientBase, IBffTrainingCalendarClient
    {
        public BffTrainingCalendarClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<TrainingCalendarPlannedEntriesContractData> GetCurrentDayPlannedEntries(CancellationToken ct = default) => Get<TrainingCalendarPlannedEntriesContractData>("training-calendar/today", ct);
    }

    public interface IBffTrainingPlansClient
    {
        Task<TrainingPlanDetailContractData> GetTrainingPlanDetailAsync(int trainingPlanId, CancellationToken ct = default);
        Task<List<TrainingPlanContractData>> GetTrainingPlansAsync(string tags, CancellationToken ct = default);
        Task<List<TagsContractData>> GetTrainingPlanTagsAsync(CancellationToken ct = default);
        Task<ArApp.Bff.Model.Content.Response.TrainingPlan.TrainingPlanButtonsViewModelContractData> RegisterAsync(int trainingPlanId, CancellationToken ct = default);
        Task<ArApp.Bff.Model.Content.Response.TrainingPlan.TrainingPlanButtonsViewModelContractData> LeaveAsync(int trainingPlanId, CancellationToken ct = default);
    }

    internal class BffTrainingPlansClient : BffClientBase, IBffTrainingPlansClient
    {
        public BffTrainingPlansClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<TrainingPlanDetailContractData> GetTrainingPlanDetailAsync(int trainingPlanId, CancellationToken ct = default) => Get<TrainingPlanDetailContractData>($"training-plans/{trainingPlanId}", ct);
        public Task<List<TrainingPlanContractData>> GetTrainingPlansAsync(string tags, CancellationToken ct = default) => Get<List<TrainingPlanContractData>>("training-plans", ct, new { tags });
        public Task<List<TagsContractData>> GetTrainingPlanTagsAsync(CancellationToken ct = default) => Get<List<TagsContractData>>("training-plans/tags", ct);
        public Task<ArApp.Bff.Model.Content.Response.TrainingPlan.TrainingPlanButtonsViewModelContractData> RegisterAsync(int trainingPlanId, CancellationToken ct = default) => Post<ArApp.Bff.Model.Content.Response.TrainingPlan.TrainingPlanButtonsViewModelContractData>($"training-plans/{trainingPlanId}/registration", null, ct);
        public Task<ArApp.Bff.Model.Content.Response.TrainingPlan.TrainingPlanButtonsViewModelContractData> LeaveAsync(int trainingPlanId, CancellationToken ct = default) => Delete<ArApp.Bff.Model.Content.Response.TrainingPlan.TrainingPlanButtonsViewModelContractData>($"training-plans/{trainingPlanId}/registration", ct);
    }

    public interface IBffTrialChallengeClient
    {
        Task<TrialChallengeContractData> GetTasksAsync(CancellationToken ct = default);
        Task SetTaskCompletedAsync(string taskId, CancellationToken ct = default);
    }

    internal class BffTrialChallengeClient : BffClientBase, IBffTrialChallengeClient
    {
        public BffTrialChallengeClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<TrialChallengeContractData> GetTasksAsync(CancellationToken ct = default) => Get<TrialChallengeContractData>("trial-challenge/tasks", ct);
        public Task SetTaskCompletedAsync(string taskId, CancellationToken ct = default) => Post($"trial-challenge/tasks/{Seg(taskId)}/completed", null, ct);
    }

    public interface IBffUserClient
    {
        Task<string> GetUserDataStoreAsync(CancellationToken ct = default);
        Task UpdateUserDataStoreAsync(string json, CancellationToken ct = default);
        Task<BffResponse<UserStatisticsContractData>> GetUserStatisticsAsync(CancellationToken ct = default);
        Task UpdateUserStatusAsync(string status, string dataId, CancellationToken ct = default);
    }

    internal class BffUserClient : BffClientBase, IBffUserClient
    {
        public BffUserClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<string> GetUserDataStoreAsync(CancellationToken ct = default) => Get<string>("user/data-store", ct);
        public Task UpdateUserDataStoreAsync(string json, CancellationToken ct = default) => Put("user/data-store", new RawJson(json), ct);
        public Task<BffResponse<UserStatisticsContractData>> GetUserStatisticsAsync(CancellationToken ct = default) => GetWithMetadata<UserStatisticsContractData>("user/statistics", ct);
        public Task UpdateUserStatusAsync(string status, string dataId, CancellationToken ct = default) => Put("user/status", new { status, dataId }, ct);
    }

    public interface IBffWeeklyGoalsClient
    {
        Task ClaimWeeklyGoalAsync(string weeklyGoalId, CancellationToken ct = default);
        Task<WeeklyGoalsContractData> GetWeeklyGoalsAsync(CancellationToken ct = default);
    }

    internal class BffWeeklyGoalsClient : BffClientBase, IBffWeeklyGoalsClient
    {
        public BffWeeklyGoalsClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task ClaimWeeklyGoalAsync(string weeklyGoalId, CancellationToken ct = default) => Post($"weekly-goals/{Seg(weeklyGoalId)}/claim", null, ct);
        public Task<WeeklyGoalsContractData> GetWeeklyGoalsAsync(CancellationToken ct = default) => Get<WeeklyGoalsContractData>("weekly-goals", ct);
    }

    public interface IBffWorkoutsClient
    {
        Task<List<TagsContractData>> GetWorkoutTagsAsync(CancellationToken ct = default);
        Task<List<WorkoutContractData>> GetWorkoutsAsync(string ids, CancellationToken ct = default);
        Task<WorkoutDetailContractData> GetWorkoutDetailAsync(int workoutId, CancellationToken ct = default);
        Task<WorkoutDetailContractData> ImportWorkoutAsync(string fileName, Stream content, string contentType, CancellationToken ct = default);
        Task UpdateWorkoutAsync(int workoutId, string name, string description, CancellationToken ct = default);
        Task DeleteWorkoutAsync(int workoutId, CancellationToken ct = default);
        Task UpdateWorkoutCollectionAsync(string collectionSlug, string[] addWorkoutIds, string[] removeWorkoutIds, CancellationToken ct = default);
        Task UpdateRouteForWorkoutAsync(int workoutId, int routeId, CancellationToken ct = default);
        Task ExternalSyncWorkoutsAsync(string providerId, CancellationToken ct = default);
        Task SyncWorkoutOfTheDayAsync(CancellationToken ct = default);
        Task<SearchResultContractData> SearchWorkoutsAsync(string searchTerm, int? minDurationSeconds, int? maxDurationSeconds, string searchRange, string tags, int? offset, int? limit, CancellationToken ct = default);
    }

    internal class BffWorkoutsClient : BffClientBase, IBffWorkoutsClient
    {
        public BffWorkoutsClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<List<TagsContractData>> GetWorkoutTagsAsync(CancellationToken ct = default) => Get<List<TagsContractData>>("workouts/tags", ct);
        public Task<List<WorkoutContractData>> GetWorkoutsAsync(string ids, CancellationToken ct = default) => Get<List<WorkoutContractData>>("workouts", ct, new { ids });
        public Task<WorkoutDetailContractData> GetWorkoutDetailAsync(int workoutId, CancellationToken ct = default) => Get<WorkoutDetailContractData>($"workouts/{workoutId}", ct);
        public Task<WorkoutDetailContractData> ImportWorkoutAsync(string fileName, Stream content, string contentType, CancellationToken ct = default) => Post<WorkoutDetailContractData>("workouts/import", FileContent(fileName, content, contentType), ct);
        public Task UpdateWorkoutAsync(int workoutId, string name, string description, CancellationToken ct = default) => Put($"workouts/{workoutId}", new { name, description }, ct);
        public Task DeleteWorkoutAsync(int workoutId, CancellationToken ct = default) => Delete($"workouts/{workoutId}", ct);
        public Task UpdateWorkoutCollectionAsync(string collectionSlug, string[] addWorkoutIds, string[] removeWorkoutIds, CancellationToken ct = default) => Put($"workouts/collections/{Seg(collectionSlug)}", new { addWorkoutIds, removeWorkoutIds }, ct);
        public Task UpdateRouteForWorkoutAsync(int workoutId, int routeId, CancellationToken ct = default) => Put($"workouts/{workoutId}/route", new { routeId }, ct);
        public Task ExternalSyncWorkoutsAsync(string providerId, CancellationToken ct = default) => Post($"workouts/external-sync/{Seg(providerId)}", null, ct);
        public Task SyncWorkoutOfTheDayAsync(CancellationToken ct = default) => Post("workouts/workout-of-the-day/sync", null, ct);
        public Task<SearchResultContractData> SearchWorkoutsAsync(string searchTerm, int? minDurationSeconds, int? maxDurationSeconds, string searchRange, string tags, int? offset, int? limit, CancellationToken ct = default) => Get<SearchResultContractData>("workouts/search", ct, new { searchTerm, minDurationSeconds, maxDurationSeconds, searchRange, tags, offset, limit });

        private static HttpContent FileContent(string fileName, Stream content, string contentType)
        {
            var file = new StreamContent(content);
            if (contentType == null || contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
            {
                return new MultipartFormDataContent { { file, "file", fileName } };
            }

            file.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            return file;
        }
    }

    // Clients whose calls the app does not make yet: registered in the container and handed on as they are.
    public interface IBffChallengeClient
    {
        Task<List<ChallengeContractData>> GetChallengesAsync(List<ChallengeContractStatus> statuses, int? maxDaysBefore, int? maxDaysAfter,
            bool? isCompleted, bool? isSigned, string orderBy, string orderDirection, int? offset, int? limit, CancellationToken ct = default);
        Task<ChallengeContractData> GetChallengeAsync(string challengeId, CancellationToken ct = default);
        Task RegisterToChallengeAsync(string challengeId, CancellationToken ct = default);
        Task UnregisterFromChallengeAsync(string challengeId, CancellationToken ct = default);
    }
    public interface IBffNotificationsClient
    {
        Task<List<NotificationContractData>> GetNotificationCenterAsync(DateTime createdBefore, int offset, int limit, CancellationToken ct = default);
        Task SetNotificationsSeenAsync(string[] notificationIds, CancellationToken ct = default);
        Task SetNotificationImpressionAsync(string notificationId, NotificationImpressionContractData impression, CancellationToken ct = default);
    }
    public interface IBffAchievementClient { }
    public interface IBffLoadingScreensClient { }
    public interface IBffCareerClient
    {
        Task<List<string>> GetVisitedCountriesAsync(CancellationToken ct = default);
    }
    public interface IBffAvatarClient { }
    public interface IBffPersonalRecordsClient
    {
        Task<List<PersonalRecordContractData>> GetPersonalRecordsAsync(CancellationToken ct = default);
    }
    public interface IBffTermsOfServiceClient
    {
        Task<TermsOfServiceOverviewContractData> GetLatestConsentOverviewAsync(CancellationToken ct = default);
        Task ConfirmConsentAsync(int termId, CancellationToken ct = default);
    }
    public interface IBffSubscriptionClient
    {
        Task<ReverseTrialContractData> GetReverseTrialAsync(CancellationToken ct = default);
        Task<ReverseTrialContractData> SendDistanceRiddenAsync(int meters, CancellationToken ct = default);
        Task<DailyPassContractData> GetDailyPassAsync(CancellationToken ct = default);
        Task<SubscriptionContractData> GetSubscriptionAsync(CancellationToken ct = default);
        Task<DeviceSubscriptionContractData> GetDeviceSubscriptionAsync(string deviceId, CancellationToken ct = default);
    }
    public interface IBffTutorialRideClient
    {
        Task<TutorialRideContractData> GetTutorialRideAsync(ArApp.Bff.Model.UnitSystems unitSystem, CancellationToken ct = default);
    }

    public interface IBffWalletClient
    {
        Task<WalletBalanceContractData> GetBalanceAsync(CancellationToken ct = default);
        Task<WalletBalanceContractData> ChargeAsync(string resourceId, string resourceType, CancellationToken ct = default);
    }

    internal class BffClient : BffClientBase, IBffChallengeClient, IBffNotificationsClient, IBffAchievementClient, IBffLoadingScreensClient,
        IBffCareerClient, IBffWalletClient, IBffAvatarClient, IBffPersonalRecordsClient, IBffTermsOfServiceClient, IBffSubscriptionClient, IBffTutorialRideClient
    {
        public BffClient(IBffOperationExecutor e, BffClientOptions o) : base(e, o) { }
        public Task<TutorialRideContractData> GetTutorialRideAsync(ArApp.Bff.Model.UnitSystems unitSystem, CancellationToken ct = default) => Get<TutorialRideContractData>("tutorial-ride", ct, new { unitSystem });
        public Task<List<ChallengeContractData>> GetChallengesAsync(List<ChallengeContractStatus> statuses, int? maxDaysBefore, int? maxDaysAfter,
            bool? isCompleted, bool? isSigned, string orderBy, string orderDirection, int? offset, int? limit, CancellationToken ct = default) =>
            Get<List<ChallengeContractData>>("challenges", ct, new { statuses, maxDaysBefore, maxDaysAfter, isCompleted, isSigned, orderBy, orderDirection, offset, limit });
        public Task<ChallengeContractData> GetChallengeAsync(string challengeId, CancellationToken ct = default) => Get<ChallengeContractData>($"challenges/{Seg(challengeId)}", ct);
        public Task RegisterToChallengeAsync(string challengeId, CancellationToken ct = default) => Post($"challenges/{Seg(challengeId)}/registration", null, ct);
        public Task UnregisterFromChallengeAsync(string challengeId, CancellationToken ct = default) => Delete($"challenges/{Seg(challengeId)}/registration", ct);
        public Task<WalletBalanceContractData> GetBalanceAsync(CancellationToken ct = default) => Get<WalletBalanceContractData>("wallet/balance", ct);
        public Task<List<string>> GetVisitedCountriesAsync(CancellationToken ct = default) => Get<List<string>>("career/visited-countries", ct);
        public Task<WalletBalanceContractData> ChargeAsync(string resourceId, string resourceType, CancellationToken ct = default) => Post<WalletBalanceContractData>("wallet/charges", new { resourceId, resourceType }, ct);
        public Task<ReverseTrialContractData> GetReverseTrialAsync(CancellationToken ct = default) => Get<ReverseTrialContractData>("subscription/reverse-trial", ct);
        public Task<ReverseTrialContractData> SendDistanceRiddenAsync(int meters, CancellationToken ct = default) => Post<ReverseTrialContractData>("subscription/reverse-trial/distance", new { meters }, ct);
        public Task<DailyPassContractData> GetDailyPassAsync(CancellationToken ct = default) => Get<DailyPassContractData>("subscription/daily-pass", ct);
        public Task<SubscriptionContractData> GetSubscriptionAsync(CancellationToken ct = default) => Get<SubscriptionContractData>("subscription", ct);
        public Task<DeviceSubscriptionContractData> GetDeviceSubscriptionAsync(string deviceId, CancellationToken ct = default) => Get<DeviceSubscriptionContractData>($"subscription/devices/{Seg(deviceId)}", ct);
        public Task<List<PersonalRecordContractData>> GetPersonalRecordsAsync(CancellationToken ct = default) => Get<List<PersonalRecordContractData>>("personal-records", ct);
        public Task<List<NotificationContractData>> GetNotificationCenterAsync(DateTime createdBefore, int offset, int limit, CancellationToken ct = default) =>
            Get<List<NotificationContractData>>("notifications", ct, new { createdBefore, offset, limit });
        public Task SetNotificationsSeenAsync(string[] notificationIds, CancellationToken ct = default) => Post("notifications/seen", new { notificationIds }, ct);
        public Task SetNotificationImpressionAsync(string notificationId, NotificationImpressionContractData impression, CancellationToken ct = default) =>
            Post($"notifications/{Seg(notificationId)}/impression", new { impression }, ct);
        public Task<TermsOfServiceOverviewContractData> GetLatestConsentOverviewAsync(CancellationToken ct = default) => Get<TermsOfServiceOverviewContractData>("terms-of-service/latest-consent-overview", ct);
        public Task ConfirmConsentAsync(int termId, CancellationToken ct = default) => Put("terms-of-service/consents/confirm", new { termId }, ct);
    }

    public static class BffClientFactory
    {
        public static IBffActivityClient CreateActivityClient(IBffOperationExecutor executor, BffClientOptions options) => new BffActivityClient(executor, options);
        public static IBffContentClient CreateContentClient(IBffOperationExecutor executor, BffClientOptions options) => new BffContentClient(executor, options);
        public static IBffEventsClient CreateEventsClient(IBffOperationExecutor executor, BffClientOptions options) => new BffEventsClient(executor, options);
        public static IBffFeatureFlagClient CreateFeatureFlagsClient(IBffOperationExecutor executor, BffClientOptions options) => new BffFeatureFlagClient(executor, options);
        public static IBffFeaturedClient CreateFeaturedClient(IBffOperationExecutor executor, BffClientOptions options) => new BffFeaturedClient(executor, options);
        public static IBffFriendsClient CreateFriendsClient(IBffOperationExecutor executor, BffClientOptions options) => new BffFriendsClient(executor, options);
        public static IBffGlobalChallengeClient CreateGlobalChallengeClient(IBffOperationExecutor executor, BffClientOptions options) => new BffGlobalChallengeClient(executor, options);
        public static IBffLongTermChallengeClient CreateLongTermChallengeClient(IBffOperationExecutor executor, BffClientOptions options) => new BffLongTermChallengeClient(executor, options);
        public static IBffMiscClient CreateMiscClient(IBffOperationExecutor executor, BffClientOptions options) => new BffMiscClient(executor, options);
        public static IBffMultiplayerDataClient CreateMultiplayerDataClient(IBffOperationExecutor executor, BffClientOptions options) => new BffMultiplayerDataClient(executor, options);
        public static IBffQuestsClient CreateQuestsClient(IBffOperationExecutor executor, BffClientOptions options) => new BffQuestsClient(executor, options);
        public static IBffRateBoxClient CreateRateBoxClient(IBffOperationExecutor executor, BffClientOptions options) => new BffRateBoxClient(executor, options);
        public static IBffRecommendationClient CreateRecommendationClient(IBffOperationExecutor executor, BffClientOptions options) => new BffRecommendationClient(executor, options);
        public static IBffRoutesClient CreateRoutesClient(IBffOperationExecutor executor, BffClientOptions options) => new BffRoutesClient(executor, options);
        public static IBffSpotlightClient CreateSpotlightClient(IBffOperationExecutor executor, BffClientOptions options) => new BffSpotlightClient(executor, options);
        public static IBffTrainingCalendarClient CreateTrainingCalendarClient(IBffOperationExecutor executor, BffClientOptions options) => new BffTrainingCalendarClient(executor, options);
        public static IBffTrainingPlansClient CreateTrainingPlansClient(IBffOperationExecutor executor, BffClientOptions options) => new BffTrainingPlansClient(executor, options);
        public static IBffTrialChallengeClient CreateTrialChallengeClient(IBffOperationExecutor executor, BffClientOptions options) => new BffTrialChallengeClient(executor, options);
        public static IBffUserClient CreateUserClient(IBffOperationExecutor executor, BffClientOptions options) => new BffUserClient(executor, options);
        public static IBffWeeklyGoalsClient CreateWeeklyGoalsClient(IBffOperationExecutor executor, BffClientOptions options) => new BffWeeklyGoalsClient(executor, options);
        public static IBffWorkoutsClient CreateWorkoutsClient(IBffOperationExecutor executor, BffClientOptions options) => new BffWorkoutsClient(executor, options);
        public static IBffChallengeClient CreateChallengeClient(IBffOperationExecutor executor, BffClientOptions options) => new BffClient(executor, options);
        public static IBffNotificationsClient CreateNotificationsClient(IBffOperationExecutor executor, BffClientOptions options) => new BffClient(executor, options);
        public static IBffAchievementClient CreateAchievementClient(IBffOperationExecutor executor, BffClientOptions options) => new BffClient(executor, options);
        public static IBffLoadingScreensClient CreateLoadingScreensClient(IBffOperationExecutor executor, BffClientOptions options) => new BffClient(executor, options);
        public static IBffCareerClient CreateCareerClient(IBffOperationExecutor executor, BffClientOptions options) => new BffClient(executor, options);
        public static IBffWalletClient CreateWalletClient(IBffOperationExecutor executor, BffClientOptions options) => new BffClient(executor, options);
        public static IBffAvatarClient CreateAvatarClient(IBffOperationExecutor executor, BffClientOptions options) => new BffClient(executor, options);
        public static IBffPersonalRecordsClient CreatePersonalRecordsClient(IBffOperationExecutor executor, BffClientOptions options) => new BffClient(executor, options);
        public static IBffTermsOfServiceClient CreateTermsOfServiceClient(IBffOperationExecutor executor, BffClientOptions options) => new BffClient(executor, options);
        public static IBffSubscriptionClient CreateSubscriptionClient(IBffOperationExecutor executor, BffClientOptions options) => new BffClient(executor, options);
        public static IBffTutorialRideClient CreateTutorialRideClient(IBffOperationExecutor executor, BffClientOptions options) => new BffClient(executor, options);
    }
}
