/*
 * Builds the lists and details of route collections by merging collections fetched from the routes
 * client with two local collections, Downloaded and Challenge. Local ones are built from route
 * video download states and active challenges. Both user and global collection lists come from one
 * in-memory cache keyed by the strings "UserCollectionItemId" and "GlobalCollectionItemId". Every
 * add or remove goes to the routes client first, then invalidates the user entry, then publishes
 * refresh messages so listeners reload from the cache. Local collections get slugs of the form
 * "local_" plus the enum name, and GetCollectionDetailAsync uses that prefix to route detail
 * requests away from the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Utils.DateTimeHelper;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Api;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.RouteCollection.Cache;
using Sydenor.Backend.Route.RouteCollection.Model;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Sort;
using Sydenor.Backend.User;
using PeldaRia.Utils.Threading;
using PeldaRia.Logging;
using PeldaRia.Utils;
using RouteThumbnails = Sydenor.Backend.Route.Model.RouteThumbnails;

namespace Sydenor.Backend.Route.RouteCollection
{
    public class RouteCollectionManager : IRouteCollectionManager
    {
        private readonly RouteVideoManager routeVideoManager;
        private readonly IUserProfileManager userProfileManager;
        private readonly IChallengeManager challengeManager;
        private readonly IRouteManager routeManager;
        /// <summary>
        /// One cache instance serves both the user and the global collection lists; the key passed
        /// to GetAsync selects which list the item provider loads.
        /// </summary>
        private readonly ISydenorCache<IList<RouteCollectionContractData>> remoteCollectionsCache;
        private readonly IEventAggregator messenger;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        private readonly IBffRoutesClient routesClient;
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private static readonly TimeSpan DebugSyncSpan = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Evaluated once when the type is initialised: entries stay valid for one minute when
        /// AppConfig.AlwaysRefreshFromApi is set, otherwise for one hour.
        /// </summary>
        private static readonly TimeSpan AllCollectionsSetupValidityTime =
            AppConfig.AlwaysRefreshFromApi ? DebugSyncSpan : TimeSpan.FromHours(1);

        public RouteCollectionManager(
            RouteVideoManager routeVideoManager,
            IUserProfileManager userProfileManager,
            IChallengeManager challengeManager,
            IRouteManager routeManager,
            ICurrentDateTimeProvider currentDateTimeProvider,
            IEventAggregator messenger,
            ISydenorCacheBuilderFactory cacheBuilderFactory,
            IBffRoutesClient routesClient)
        {
            this.routeVideoManager = routeVideoManager ?? throw new ArgumentNullException(nameof(routeVideoManager));
            this.userProfileManager = userProfileManager ?? throw new ArgumentNullException(nameof(userProfileManager));
            this.challengeManager = challengeManager ?? throw new ArgumentNullException(nameof(challengeManager));
            this.routeManager = routeManager ?? throw new ArgumentNullException(nameof(routeManager));
            this.messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            this.routesClient = routesClient;
            this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));
            if (cacheBuilderFactory == null) throw new ArgumentNullException(nameof(cacheBuilderFactory));

            // The user id is read synchronously once, so the cache is tied to whichever user is
            // current when this manager is constructed.
            var firebaseUid = userProfileManager.GetUser().FirebaseUid;

            // The builder calls ask for no size limit and no persistence, with each entry expiring
            // after AllCollectionsSetupValidityTime; the item provider is given the routes client
            // and the time provider to load entries.
            remoteCollectionsCache = cacheBuilderFactory
                .GetStringCacheBuilder<IList<RouteCollectionContractData>>("route_remote_collections_cache",
                    setup => new RouteCollectionCacheItemProvider(routesClient, currentDateTimeProvider, setup))
                .WithFirebaseUid(firebaseUid)
                .WithDefaultItemTimeValidity(AllCollectionsSetupValidityTime)
                .WithoutSizeLimitation()
                .WithoutPersisting()
                .Build();
        }

        public async Task<IReadOnlyList<RouteCollection.Model.RouteCollection>> GetUserCollectionsAsync(CancellationToken ct = default)
        {
            // The three lookups start together and run concurrently; only the cache call receives
            // the cancellation token, and Task.WhenAll rethrows if any of them fails.
            var getAllCollectionsTask = remoteCollectionsCache.GetAsync("UserCollectionItemId", ct);
            var getDownloadedCollectionTask = GetCollectionAsync(RouteCollectionType.Downloaded);
            var getChallengesCollectionTask = GetCollectionAsync(RouteCollectionType.Challenge);

            await Task.WhenAll(getAllCollectionsTask, getDownloadedCollectionTask, getChallengesCollectionTask);

            var collections = new List<RouteCollection.Model.RouteCollection>();
            var allCollections = await getAllCollectionsTask;

            // Remote collections are added only when the cache returned a non-empty list, but the
            // two local collections are always appended.
            if (allCollections != null && allCollections.Count > 0)
            {
                collections.AddRange(ToRouteCollections(allCollections));
            }

            collections.Add(await getDownloadedCollectionTask);
            collections.Add(await getChallengesCollectionTask);

            // OrderByDescending is stable, so collections with equal counts keep their insertion
            // order: remote ones first, then Downloaded, then Challenge.
            return collections
                .OrderByDescending(c => c.ItemsCount)
                .ToList();
        }

        public async Task<IReadOnlyList<RouteCollection.Model.RouteCollection>> GetGlobalCollectionsAsync(CancellationToken ct = default)
        {
            // The cached list is mapped to model objects directly, with no local collections
            // added.
            var collections = await remoteCollectionsCache.GetAsync("GlobalCollectionItemId", ct);
            return ToRouteCollections(collections);
        }

        public async Task<RouteCollectionDetail> GetNextCollectionDetailAsync(
            string slug,
            int offset,
            int limit,
            string sortKey = null,
            SortOrder sortOrder = SortOrder.Descending,
            CancellationToken ct = default)
        {
            // Paging is delegated to the client through offset and limit, and the sort order is
            // converted to its query form by ToQueryParam.
            var collectionResult = await routesClient.GetRouteCollectionDetailAsync(slug, offset, limit, sortKey, sortOrder.ToQueryParam(), ct);
            return new RouteCollectionDetail(collectionResult);
        }

        public async Task<RouteCollectionDetail> GetCollectionDetailAsync(string slug, string sortKey = null,
            SortOrder sortOrder = SortOrder.Descending,
            CancellationToken ct = default)
        {
            var sortArgs = new KeyValuePair<string, SortOrder>(sortKey, sortOrder);
            // Slugs produced by GetCollectionAsync, such as "local_Downloaded", are resolved
            // locally. For example, "local_Challenge" becomes "Challenge", converts to
            // RouteCollectionType.Challenge and is built from active challenges. Replace removes
            // every occurrence of "local_", not only the prefix.
            if (slug.StartsWith("local_"))
            {
                var collectionTypeString = slug.Replace("local_", string.Empty);

                if (!EnumUtils<RouteCollectionType>.TryConvert(collectionTypeString, out var collectionType, true, false))
                {
                    // A local slug whose remainder does not convert to the enum is rejected with
                    // the whole slug as the exception's parameter name.
                    throw new ArgumentOutOfRangeException(slug);
                }
                return await GetCollectionDetailAsync(collectionType, sortKey, sortOrder);
            }

            // Remote slugs fetch the whole collection: offset and limit are passed as null.
            var collectionResult = await routesClient.GetRouteCollectionDetailAsync(slug, null, null, sortArgs.Key, sortArgs.Value.ToQueryParam(), ct);
            return new RouteCollectionDetail(collectionResult);
        }

        public async Task AddToCollectionAsync(int routeId, string slug, CancellationToken ct = default)
        {
            // The order matters: the change is made remotely first, then the cached user list is
            // dropped, then listeners are told to refresh, so a reload triggered by the messages
            // cannot be served the stale cached list. If the client call throws, neither
            // invalidation nor messages happen.
            await routesClient.AddRouteToCollectionAsync(slug, routeId.ToString(), ct);
            await remoteCollectionsCache.InvalidateAsync("UserCollectionItemId", ct);
            messenger.PublishOnBackgroundThread(new RouteCollectionsRefreshMessage());
            messenger.PublishOnBackgroundThread(new RouteCollectionRefreshMessage(slug));
        }

        public async Task RemoveFromCollectionAsync(int routeId, string slug, CancellationToken ct = default)
        {
            await routesClient.RemoveRouteFromCollectionAsync(slug, routeId.ToString(), ct);
            await remoteCollectionsCache.InvalidateAsync("UserCollectionItemId", ct);
            messenger.PublishOnBackgroundThread(new RouteCollectionsRefreshMessage());
            messenger.PublishOnBackgroundThread(new RouteCollectionRefreshMessage(slug));
            // Not awaited: AsyncCall lets the cached route detail be deleted in the background, so
            // this method can complete before the deletion does.
            routeManager.DeleteRouteDetailAsync(routeId, ct).AsyncCall();
        }
        
        public async Task AddToFavouriteAsync(int routeId, CancellationToken ct = default)
        {
            var user = await userProfileManager.GetUserAsync(ct);
            // The favourites collection is an ordinary remote collection whose slug is derived
            // from the user's Firebase uid.
            var slug = RouteCollectionUtils.GetFavouriteSlug(user.FirebaseUid);
            await AddToCollectionAsync(routeId, slug, ct);
            // After the collection change, the route detail is fetched fresh.
            await routeManager.GetFreshRouteDetailAsync(routeId, ct);
        }

        public async Task RemoveFromFavouriteAsync(int routeId, CancellationToken ct = default)
        {
            var user = await userProfileManager.GetUserAsync(ct);
            var slug = RouteCollectionUtils.GetFavouriteSlug(user.FirebaseUid);
            await RemoveFromCollectionAsync(routeId, slug, ct);
            await routeManager.GetFreshRouteDetailAsync(routeId, ct);
        }

        public async Task RefreshUnfinishedCollectionAsync(CancellationToken ct = default)
        {
            // Forces a reload of the user entry to learn whether an Unfinished collection exists;
            // without one, the method returns with no invalidation and no messages.
            IReadOnlyList<RouteCollection.Model.RouteCollection> userCollections = ToRouteCollections(await remoteCollectionsCache.GetForceRefreshAsync("UserCollectionItemId", ct));
            var unfinishedCollection = userCollections.FirstOrDefault(c => c.CollectionType == RouteCollectionType.Unfinished);
            if (unfinishedCollection == null) return;

            // The freshly loaded entry is invalidated again before publishing, so subscribers that
            // reload will hit the provider once more.
            await remoteCollectionsCache.InvalidateAsync("UserCollectionItemId", ct);
            messenger.PublishOnBackgroundThread(new RouteCollectionsRefreshMessage());
            messenger.PublishOnBackgroundThread(new RouteCollectionRefreshMessage(unfinishedCollection.Slug));
        }

        private async Task<RouteCollection.Model.RouteCollection> GetCollectionAsync(RouteCollectionType collectionType)
        {
            // Builds the summary card for a local collection: its thumbnail comes from the first
            // route id only, and stays null when there are no ids or that route's overview fails
            // to load.
            var ids = await GetRoutesIds(collectionType);
            RouteThumbnails thumbnails = ids.Any()
                ? await GetRouteThumbnail(ids.First())
                : null;
            
            var itemsCount = ids.Length;

            if (collectionType == RouteCollectionType.Challenge)
            {
                // For Challenge, the count also includes unfinished workout segments. For example,
                // 3 route ids plus 2 workout segments give 5 here, while GetCollectionDetailAsync
                // counts only the 3 routes.
                itemsCount += await GetChallengesWorkoutsCount();
            }

            return new RouteCollection.Model.RouteCollection(
                null, string.Format("{0}{1}", "local_", collectionType), collectionType,
                RouteCollectionUtils.IsCollectionEditable(collectionType), itemsCount, thumbnails);
        }

        private async Task<RouteCollectionDetail> GetCollectionDetailAsync(
            RouteCollectionType collectionType,
            string sortKey = null,
            SortOrder sortOrder = SortOrder.Descending)
        {
            var routes = await GetRoutesInfo(collectionType);
            // A null route list yields a null detail instead of an empty one.
            if (routes == null)
            {
                return null;
            }

            // Sorting happens only for a non-empty key; otherwise the routes keep the order
            // returned by the route manager.
            if (!string.IsNullOrEmpty(sortKey))
            {
                routes = OrderBy(routes, sortKey, sortOrder).ToList();
            }

            // The collection thumbnail is taken from the first route that has thumbnails, after
            // sorting, so the chosen image can change with the sort key.
            var firstThumbnailRoute = routes.FirstOrDefault(x => x.Thumbnails != null);
            var thumbnails = firstThumbnailRoute?.Thumbnails;
            var collection = new RouteCollection.Model.RouteCollection(
                null, string.Format("{0}{1}", "local_", collectionType), 
                collectionType,
                RouteCollectionUtils.IsCollectionEditable(collectionType), 
                routes.Count, 
                thumbnails);

            return new RouteCollectionDetail(routes, collection);
        }

        /// <summary>
        /// Maps the string key to a RouteOverview property; matching is case sensitive. Every value
        /// other than SortOrder.Ascending sorts descending, and an unrecognised key returns the
        /// input list unchanged.
        /// </summary>
        private static IEnumerable<RouteOverview> OrderBy(IReadOnlyList<RouteOverview> list, string sortKye, SortOrder order)
        {
            switch (sortKye)
            {
                case "rating":
                    return order == SortOrder.Ascending
                        ? list.OrderBy(x => x.Rating).ToList()
                        : list.OrderByDescending(x => x.Rating).ToList();

                case "distance":
                    return order == SortOrder.Ascending
                        ? list.OrderBy(x => x.DistanceMeters).ToList()
                        : list.OrderByDescending(x => x.DistanceMeters).ToList();

                case "eta":
                    return order == SortOrder.Ascending
                        ? list.OrderBy(x => x.EstimatedTime).ToList()
                        : list.OrderByDescending(x => x.EstimatedTime).ToList();

                case "elevation":
                    return order == SortOrder.Ascending
                        ? list.OrderBy(x => x.AscendedMeters).ToList()
                        : list.OrderByDescending(x => x.AscendedMeters).ToList();

                case "onlineRiders":
                    return order == SortOrder.Ascending
                        ? list.OrderBy(x => x.OnlineRidersCount).ToList()
                        : list.OrderByDescending(x => x.OnlineRidersCount).ToList();

                case "name":
                    return order == SortOrder.Ascending
                        ? list.OrderBy(x => x.Name).ToList()
                        : list.OrderByDescending(x => x.Name).ToList();
            }

            return list;
        }

        /// <summary>
        /// Only Downloaded and Challenge have local route sources; any other type throws
        /// ArgumentException.
        /// </summary>
        private async Task<IReadOnlyList<RouteOverview>> GetRoutesInfo(RouteCollectionType collectionType)
        {
            switch (collectionType)
            {
                case RouteCollectionType.Downloaded:
                    return await GetDownloadedRoutesInfo();

                case RouteCollectionType.Challenge:
                    return await GetChallengesRoutesInfo();

                default:
                    throw new ArgumentException(string.Format("{0} does not have behaviour for {1}!", nameof(GetRoutesInfo), collectionType));
            }
        }

        /// <summary>
        /// Same two supported types as GetRoutesInfo, but an unsupported type throws
        /// ArgumentOutOfRangeException here.
        /// </summary>
        private async Task<int[]> GetRoutesIds(RouteCollectionType collectionType)
        {
            switch (collectionType)
            {
                case RouteCollectionType.Downloaded:
                    return GetDownloadedRoutesIds();

                case RouteCollectionType.Challenge:
                    return await GetChallengesRoutesIds();

                default:
                    throw new ArgumentOutOfRangeException(nameof(collectionType), string.Format("{0} does not have behaviour for {1}!", nameof(GetRoutesIds), collectionType));
            }
        }

        private async Task<IReadOnlyList<RouteOverview>> GetDownloadedRoutesInfo()
        {
            var routeIds = GetDownloadedRoutesIds();
            // Skips the route manager call when there are no ids and returns an empty list.
            return routeIds.Any() ? await routeManager.GetRouteOverviewsAsync(routeIds) : new List<RouteOverview>();
        }

        /// <summary>
        /// A route counts as downloaded while its video download is Done, Paused or Running. For
        /// example, videos for routes 4, 9 and 12 with states Done, Failed and Running give [4,
        /// 12]. The status is looked up again in each comparison, up to three times per video.
        /// </summary>
        private int[] GetDownloadedRoutesIds()
        {
            return routeVideoManager.GetVideoInfos()
                .Where(v => routeVideoManager.GetVideoDownloadStatus(v.RouteId) == RouteVideoDownloadStatus.Done
                            || routeVideoManager.GetVideoDownloadStatus(v.RouteId) == RouteVideoDownloadStatus.Paused
                            || routeVideoManager.GetVideoDownloadStatus(v.RouteId) == RouteVideoDownloadStatus.Running)
                .Select(v => v.RouteId)
                .ToArray();
        }

        private async Task<IReadOnlyList<RouteOverview>> GetChallengesRoutesInfo()
        {
            var routeIds = await GetChallengesRoutesIds();
            // As with downloaded routes, an empty id set gives an empty list without calling the
            // route manager.
            return routeIds.Any() ? await routeManager.GetRouteOverviewsAsync(routeIds) : new List<RouteOverview>();
        }

        private async Task<int[]> GetChallengesRoutesIds()
        {
            // The same time is used for every challenge, so all of them are checked against one
            // instant.
            var now = currentDateTimeProvider.GetNow();
            var filter = ChallengesQueryFilter.CreateAllActualChallengesWithRegistrationFilter(true);
            // The factory filter is narrowed to challenges that are not completed.
            filter.IsCompleted = false;

            // Keeps challenges whose date range contains now, both ends inclusive, and takes their
            // unfinished route segments. Distinct merges a route shared by several challenges:
            // challenge A with route 5 and finished route 7, plus challenge B with route 5, gives
            // [5].
            var result = (await challengeManager.GetChallengesAsync(filter))
                .Where(c => now >= c.DateFrom && now <= c.DateTo)
                .SelectMany(c => c.ChallengeSegments)
                .Where(cs => cs.SegmentType == ChallengeSegmentType.Route && !cs.Finished)
                .Select(cs => cs.RouteId)
                .Distinct()
                .ToArray();

            return result;
        }

        private async Task<int> GetChallengesWorkoutsCount()
        {
            var now = currentDateTimeProvider.GetNow();
            var filter = ChallengesQueryFilter.CreateAllActualChallengesWithRegistrationFilter(true);
            filter.IsCompleted = false;

            // Same challenge selection as GetChallengesRoutesIds, but counts unfinished workout
            // segments. Distinct compares the segment objects themselves, not route ids.
            return (await challengeManager.GetChallengesAsync(filter))
                .Where(c => now >= c.DateFrom && now <= c.DateTo)
                .SelectMany(c => c.ChallengeSegments)
                .Where(cs => cs.SegmentType == ChallengeSegmentType.Workout && !cs.Finished)
                .Distinct()
                .Count();
        }

        private async Task<RouteThumbnails> GetRouteThumbnail(int routeId)
        {
            // Any exception is logged as a warning and turned into a null thumbnail, so one failed
            // overview does not fail the collection summary or GetUserCollectionsAsync.
            try
            {
                return (await routeManager.GetRouteOverviewAsync(routeId)).Thumbnails;
            }
            catch (Exception e)
            {
                Log.Warn(e, "{MethodMame} - Failed to load routeOveriew for routeId: {RouteId} ", nameof(GetRouteThumbnail), routeId);
                return null;
            }
        }

        private static IReadOnlyList<RouteCollection.Model.RouteCollection> ToRouteCollections(IEnumerable<RouteCollectionContractData> routeCollectionsData)
        {
            // Each contract item becomes one model collection, in input order; the result is
            // materialised into a list.
            return routeCollectionsData.Select(x => new RouteCollection.Model.RouteCollection(x)).ToList();
        }
    }
}
