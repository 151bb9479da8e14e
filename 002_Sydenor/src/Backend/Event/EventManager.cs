/*
 * Serves event lists, event details, start lists and invitations, reading most of them through six
 * separate caches and calling the events client directly for paging, counts and the register,
 * unregister and reject actions. Each write action calls the client first, then updates or
 * invalidates the affected caches and publishes messages so other subscribers can refresh. When
 * the detail cache reports changed data, the manager publishes the new detail and, in the
 * background, invalidates every cached event list group that holds that event. It also handles
 * invitation update messages by dropping all cached invitation lists.
 */
using Caliburn.Micro;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Requests;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Event.Cache;
using Sydenor.Backend.Event.Invitation.Cache;
using Sydenor.Backend.Event.Invitation.Model;
using Sydenor.Backend.Event.Messages;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Network.SignalR.Hubs.ServerEvent.Messages.EntityUpdate;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using EventStatus = Sydenor.Backend.Event.Model.EventStatus;

namespace Sydenor.Backend.Event
{
    public class EventManager : EventAggregatorSubscriber, IEventManager,
        IHandle<EventInvitationUpdatedMessage>
    {
        private const string EventsCacheName = "events_cache";
        private const string EventDetailCacheName = "event_detail_cache";
        private const string TimeSeriesCacheName = "event_time_series_cache";
        private const string EventStartListsCacheName = "event_start_lists_cache";
        private const string EventInvitationsCacheName = "event_invitations_cache";
        private const string EventInvitationDetailCacheName = "event_invitation_detail_cache";
        /// <summary>
        /// All six caches use this item validity: 10 seconds when AppConfig.AlwaysRefreshFromApi is
        /// set, otherwise one minute; being static readonly, it is read once per process.
        /// </summary>
        private static readonly TimeSpan EventsCacheSetupValidityTime = AppConfig.AlwaysRefreshFromApi ? TimeSpan.FromSeconds(10) : TimeSpan.FromMinutes(1);
        
        #region Members

        private readonly string firebaseUid;
        private readonly ISydenorCache<SydenorCacheEnumKey<GetEventsContentType>, List<EventContractData>> eventsCache;
        private readonly ISydenorCache<EventDetailContractData> eventDetailCache;
        private readonly ISydenorCache<Dictionary<SydenorAttribute, List<double>>> timeSeriesCache;
        private readonly ISydenorCache<List<EventRiderData>> startListsCache;
        private readonly ISydenorCache<List<EventInvitationContractData>> eventInvitationsCache;
        private readonly ISydenorCache<EventInvitationDetailContractData> eventInvitationDetailCache;
        private readonly object refreshGroupCachesLock = new object();
        /// <summary>
        /// Holds the latest request Guid per event id for RefreshUpdatedEventGroupCaches, guarded
        /// by refreshGroupCachesLock, so a queued refresh can see that a newer one for the same
        /// event was requested after it.
        /// </summary>
        private readonly Dictionary<string, Guid> refreshGroupCachesGuids = new Dictionary<string, Guid>();
        /// <summary>
        /// Lets only one group-cache refresh run at a time (created with initial and maximum count
        /// 1).
        /// </summary>
        private readonly SemaphoreSlim refreshGroupCachesSemaphore;
        private readonly IBffEventsClient eventsClient;
        
        #endregion

        #region Initialization

        /// <summary>
        /// A null userProfileManager, requestManager or eventsClient throws ArgumentNullException,
        /// while cacheBuilderFactory and currentDateTimeProvider are not checked. The user's
        /// FirebaseUid is read once here, so the manager stays bound to the user present at
        /// construction.
        /// </summary>
        public EventManager(
            IUserProfileManager userProfileManager,
            IBffEventsClient eventsClient,
            IHttpRequestManager requestManager,
            ICurrentDateTimeProvider currentDateTimeProvider,
            ISydenorCacheBuilderFactory cacheBuilderFactory)
            : base(null, true)
        {
            if (userProfileManager == null)
            {
                throw new ArgumentNullException(nameof(userProfileManager));
            }

            if (requestManager == null)
            {
                throw new ArgumentNullException(nameof(requestManager));
            }

            this.eventsClient = eventsClient ?? throw new ArgumentNullException(nameof(eventsClient));

            var user = userProfileManager.GetUser();
            this.firebaseUid = user.FirebaseUid;

            this.eventsCache = cacheBuilderFactory
                .GetCompositeCacheBuilder<SydenorCacheEnumKey<GetEventsContentType>, List<EventContractData>>(
                    EventsCacheName, setup => new EventsCacheItemProvider(this.eventsClient, currentDateTimeProvider, setup))
                .WithFirebaseUid(this.firebaseUid)
                .WithDefaultItemTimeValidity(EventsCacheSetupValidityTime)
                .WithoutSizeLimitation()
                .WithoutPersisting()
                .BuildComposite();

            this.eventDetailCache = cacheBuilderFactory.GetStringCacheBuilder(
                EventDetailCacheName, setup =>
                {
                    var provider = new EventDetailCacheItemProvider(this.eventsClient, currentDateTimeProvider, setup);
                    // Whenever the provider reports new detail data, subscribers get an
                    // EventDetailRefreshedMessage (skipped if messenger is null), and the list
                    // groups holding this event are refreshed through AsyncCall rather than
                    // awaited.
                    provider.OnCacheChanged += data =>
                    {
                        var eventDetail = new EventDetail(data);
                        messenger?.PublishOnBackgroundThread(new EventDetailRefreshedMessage(eventDetail));
                        this.RefreshUpdatedEventGroupCaches(new EventDetail(data)).AsyncCall();
                    };
                    return provider;
                })
                .WithFirebaseUid(this.firebaseUid)
                .WithDefaultItemTimeValidity(EventsCacheSetupValidityTime)
                .WithoutSizeLimitation()
                .WithoutPersisting()
                .Build();

            // Keyed by the time-series URL and built on the request manager; unlike the event and
            // invitation caches, neither this cache nor the start list cache is given the user's
            // FirebaseUid.
            this.timeSeriesCache = cacheBuilderFactory.GetStringCacheBuilder(
                    TimeSeriesCacheName,
                    setup => new TimeSeriesCacheItemProvider(requestManager, currentDateTimeProvider, setup))
                .WithDefaultItemTimeValidity(EventsCacheSetupValidityTime)
                .WithoutSizeLimitation()
                .WithoutPersisting()
                .Build();

            this.startListsCache = cacheBuilderFactory.GetStringCacheBuilder(
                    EventStartListsCacheName,
                    setup => new StartListCacheItemProvider(this.eventsClient, currentDateTimeProvider, setup))
                .WithDefaultItemTimeValidity(EventsCacheSetupValidityTime)
                .WithoutSizeLimitation()
                .WithoutPersisting()
                .Build();

            this.eventInvitationsCache = cacheBuilderFactory.GetStringCacheBuilder(
                EventInvitationsCacheName,
                setup => new EventInvitationsCacheItemProvider(this.eventsClient, currentDateTimeProvider, setup))
                .WithFirebaseUid(firebaseUid)
                .WithDefaultItemTimeValidity(EventsCacheSetupValidityTime)
                .WithoutSizeLimitation()
                .WithoutPersisting()
                .Build();

            this.eventInvitationDetailCache = cacheBuilderFactory.GetStringCacheBuilder(
                    EventInvitationDetailCacheName, setup => new EventInvitationDetailCacheItemProvider(this.eventsClient, currentDateTimeProvider, setup))
                .WithFirebaseUid(this.firebaseUid)
                .WithDefaultItemTimeValidity(EventsCacheSetupValidityTime)
                .WithoutSizeLimitation()
                .WithoutPersisting()
                .Build();
            
            this.refreshGroupCachesSemaphore = new SemaphoreSlim(1, 1);
        }
        
        #endregion

        #region GetEvent

        /// <summary>
        /// When force is true, GetForceRefreshAsync is used even if the cached list is still valid;
        /// either way the list for this content kind is mapped into a new list of EventOverview.
        /// </summary>
        public async Task<IReadOnlyList<EventOverview>> GetEventsAsync(
            GetEventsContentType content,
            bool force = false,
            System.Threading.CancellationToken ct = default)
        {
            var key = new SydenorCacheEnumKey<GetEventsContentType>(content);
            var events = force
                ? await this.eventsCache.GetForceRefreshAsync(key, ct)
                : await this.eventsCache.GetAsync(key, ct);
            
            return events.Select(e => new EventOverview(e)).ToList();
        }

        /// <summary>
        /// Paging goes straight to the client with offset and limit, and the page is not written
        /// into eventsCache, so the cached first load stays as it was.
        /// </summary>
        public async Task<IReadOnlyList<EventOverview>> GetNextEventsAsync(GetEventsContentType content, int offset, int limit, CancellationToken ct = default)
        {
            var events = await this.eventsClient.GetEventsAsync(content, offset, limit, ct).ConfigureAwait(false);
            return events.Select(e => new EventOverview(e)).ToList();
        }
        
        /// <summary>
        /// The detail comes from the cache (force-refreshed when force is true), and
        /// CreateEventDetail then turns it into a group ride or race detail, possibly fetching time
        /// series.
        /// </summary>
        public async Task<EventDetail> GetEventDetailAsync(
            string id,
            bool force = false,
            System.Threading.CancellationToken ct = default)
        {
            var eventDetailData = force
                ? await this.eventDetailCache.GetForceRefreshAsync(id, ct)
                : await this.eventDetailCache.GetAsync(id, ct);

            return await this.CreateEventDetail(eventDetailData, ct);
        }
        
        public async Task<EventDetail> GetFreshEventDetailAsync(string id, CancellationToken ct = default)
        {
            // Bypasses the detail cache and asks the client with refreshSchedule set; the result
            // is not stored, so later cached reads can still return older data.
            var eventDetailData = await this.eventsClient.GetEventAsync(id, refreshSchedule: true, ct).ConfigureAwait(false);
            return await this.CreateEventDetail(eventDetailData, ct);
        }

        public async Task<IReadOnlyList<EventRider>> GetStartListAsync(string eventId, CancellationToken ct = default)
        {
            var riders = await this.startListsCache.GetAsync(eventId, ct);
            return riders.Select(r => new EventRider(r)).ToList();
        }

        public async Task<EventDetail> RegisterAsync(string eventId, string passphrase = null, string invitationId = null, CancellationToken ct = default)
        {
            // The server call comes first and cancellation is checked only afterwards, so a token
            // cancelled during the call leaves the server-side registration in place but skips
            // every cache update and message below.
            var newDetail = await this.eventsClient.RegisterToEventAsync(eventId, passphrase, ct).ConfigureAwait(false);

            ct.ThrowIfCancellationRequested();

            // The returned detail replaces the cached one, and all invitation lists plus this
            // event's start list are dropped so their next read goes to the API.
            await this.eventDetailCache.AddOrUpdateAsync(eventId, newDetail, ct);
            await this.eventInvitationsCache.InvalidateAllAsync(ct);

            await this.startListsCache.InvalidateAsync(eventId, ct);
            messenger?.PublishOnBackgroundThread(new EventDetailRefreshedMessage(new EventDetail(newDetail)));

            // Only when registering through an invitation is that invitation's detail dropped and
            // an EventInvitationUpdatedMessage published; this manager's own Handle then
            // invalidates the invitation lists a second time.
            if (!string.IsNullOrEmpty(invitationId))
            {
                await this.eventInvitationDetailCache.InvalidateAsync(invitationId, ct);
                messenger?.PublishOnBackgroundThread(new EventInvitationUpdatedMessage(invitationId));
            }

            return await this.CreateEventDetail(newDetail, ct);
        }

        public async Task<EventDetail> UnregisterAsync(string eventId, CancellationToken ct = default)
        {
            var newDetail = await this.eventsClient.UnregisterFromEventAsync(eventId, ct).ConfigureAwait(false);

            ct.ThrowIfCancellationRequested();

            await this.eventDetailCache.AddOrUpdateAsync(eventId, newDetail, ct);

            await this.startListsCache.InvalidateAsync(eventId, ct);
            
            this.messenger.PublishOnBackgroundThread(new EventDetailRefreshedMessage(new EventDetail(newDetail)));

            return await this.CreateEventDetail(newDetail, ct);
        }
        
        #endregion

        #region EventInvitation

        public async Task<EventInvitationDetail> GetEventInvitationDetailAsync(
            string id,
            bool force = false,
            System.Threading.CancellationToken ct = default)
        {
            var detail = force
                ? await this.eventInvitationDetailCache.GetForceRefreshAsync(id, ct)
                : await this.eventInvitationDetailCache.GetAsync(id, ct);

            return new EventInvitationDetail(detail);
        }

        public async Task<IReadOnlyList<EventInvitation>> GetEventInvitationsAsync(bool force = false, CancellationToken ct = default)
        {
            // All invitation lists are cached under a single key, the user's FirebaseUid.
            var invitations = force
                ? await this.eventInvitationsCache.GetForceRefreshAsync(this.firebaseUid, ct)
                : await this.eventInvitationsCache.GetAsync(this.firebaseUid, ct);
            
            return invitations.Select(e => new EventInvitation(e)).ToList();
        }

        /// <summary>
        /// Paging goes straight to the client and is not cached.
        /// </summary>
        public async Task<IReadOnlyList<EventInvitation>> GetNextEventInvitationsAsync(int offset, int limit, CancellationToken ct = default)
        {
            var invitations = await this.eventsClient.GetEventInvitationsAsync(
                offset,
                limit,
                ct).ConfigureAwait(false);
            
            return invitations.Select(e => new EventInvitation(e)).ToList();
        }
        
        public async Task<bool> RejectInvitationAsync(string invitationId, CancellationToken ct = default)
        {
            // The client's result is returned as is, but the list cache and this invitation's
            // detail are invalidated, and the update message is published, even when that result
            // is false.
            var isSuccessfullyRejected = await this.eventsClient.RejectEventInvitationAsync(invitationId, ct).ConfigureAwait(false);
            
            await this.eventInvitationsCache.InvalidateAllAsync(ct);
            await this.eventInvitationDetailCache.InvalidateAsync(invitationId, ct);
            
            messenger?.PublishOnBackgroundThread(new EventInvitationUpdatedMessage(invitationId));
            
            return isSuccessfullyRejected;
        }

        public async Task<int> GetEventInvitationsCount(CancellationToken ct = default)
        {
            return await this.eventsClient.GetEventInvitationsCountAsync(ct).ConfigureAwait(false);
        }

        /// <summary>
        /// Any message with a non-empty InvitationId, including the ones this class publishes,
        /// drops every cached invitation list; once the manager is Disposed, nothing happens.
        /// </summary>
        public async void Handle(EventInvitationUpdatedMessage message)
        {
            if (string.IsNullOrEmpty(message.InvitationId) || Disposed)
                return;

            await this.eventInvitationsCache.InvalidateAllAsync();
        }
		#endregion

        #region Private methods

        /// <summary>
        /// A group ride contract becomes EventGroupRideDetail, with time series loaded from
        /// timeSeriesCache by the virtual leader's TimeSeriesUrl when present and null otherwise;
        /// any other contract type becomes EventRaceDetail.
        /// </summary>
        private async Task<EventDetail> CreateEventDetail(EventDetailContractData data, CancellationToken ct = default)
        {
            if (data is EventGroupRideDetailContractData groupRideData)
            {
                Dictionary<SydenorAttribute, List<double>> timeSeriesData = null;
                if (groupRideData.VirtualLeaderData?.TimeSeriesUrl != null)
                {
                    timeSeriesData = await this.timeSeriesCache.GetAsync(groupRideData.VirtualLeaderData.TimeSeriesUrl, ct);
                }

                return new EventGroupRideDetail(groupRideData, timeSeriesData);
            }
            else
            {
                return new EventRaceDetail(data);
            }
        }

        /// <summary>
        /// Invalidates the cached event list groups that an updated event belongs to, running at
        /// most one refresh at a time and skipping requests that have become stale.
        /// </summary>
        private async Task RefreshUpdatedEventGroupCaches(EventDetail data)
        {
            // Each call records its own Guid as the latest for the event before waiting. If calls
            // A1 and then A2 for the same id queue behind a running refresh, A2 overwrites A1's
            // Guid, so A1 returns when it wakes and only A2 does the work.
            var myGuid = Guid.NewGuid();
            
            lock (refreshGroupCachesLock)
            {
                refreshGroupCachesGuids[data.Id] = myGuid;
            }

            // The wait sits inside try, so the finally releases the semaphore on every exit after
            // acquiring it, including the early return below.
            try
            {
                await refreshGroupCachesSemaphore.WaitAsync();
                
                lock (refreshGroupCachesLock)
                {
                    if (refreshGroupCachesGuids.TryGetValue(data.Id, out var lastGuid) && lastGuid != myGuid)
                    {
                        return;
                    }
                }

                // Walks every GetEventsContentType value; a group whose list is not in the cache
                // is skipped because there is nothing to invalidate.
                foreach (var enumKey in Enum.GetValues(typeof(GetEventsContentType)).Cast<GetEventsContentType>())
                {
                    var key = new SydenorCacheEnumKey<GetEventsContentType>(enumKey);
                    var groupCachedIds = this.eventsCache.Get(key)
                        ?.Select(e => e.Id)
                        .ToList();
                    
                    if (groupCachedIds == null) continue;
                    
                    // && binds tighter than ||, so the id is added for the Active group only when
                    // the event is active, and for the Finished group in every case; each group it
                    // is added to is invalidated below.
                    if (data.Status == EventStatus.Active 
                        && enumKey == GetEventsContentType.Active
                        || enumKey == GetEventsContentType.Finished)
                    {
                        groupCachedIds.Add(data.Id);
                    }
            
                    // For any other group, invalidation happens only if its cached ids already
                    // contain the event, and each invalidated group is announced with an
                    // EventGroupRefreshedMessage.
                    if (!groupCachedIds.IsNullOrEmpty() && groupCachedIds.Contains(data.Id))
                    {
                        await this.eventsCache.InvalidateAsync(key);
                        messenger.PublishOnBackgroundThread(new EventGroupRefreshedMessage(enumKey));
                    }
                }
            }
            finally
            {
                refreshGroupCachesSemaphore.Release();
            }
        }

        #endregion
    }
}
