/*
 * Provides route data to the app: route details and geometry, search, overviews, collections,
 * segments and pace partner passes, mostly fetched through the routes client and kept in several
 * caches that the constructor builds. The two local collections, Downloaded and Challenge, are
 * assembled on the client from the video download state and from the user's active challenges, and
 * are addressed by slugs prefixed with "local_". Changes such as rating, favouriting, or adding a
 * route to a collection first call the client and then either invalidate the affected cache entry
 * or force a refresh of the route detail. Fetching a pace partner pass relies on
 * GetPacePartnersAsync having stored a signed cookie on the pass cache provider. Incoming messages
 * about activity uploads and video downloads invalidate cached details or update the Downloaded
 * collection without awaiting the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Model.Response;
using ArApp.Bff.Model.Response.RouteSegments;
using ArApp.Bff.Client;
using NLog;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.Api;
using Sydenor.Backend.Route.Cache;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.PacePartner.Cache;
using Sydenor.Backend.Route.PacePartner.Model;
using Sydenor.Backend.Route.RouteCollection;
using Sydenor.Backend.Route.RouteCollection.Cache;
using Sydenor.Backend.Route.RouteCollection.Model;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.Backend.Route.Search.Cache;
using Sydenor.Backend.Route.Search.Model;
using MPCommon.Messages;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Sort;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Models;
using RouteThumbnails = Sydenor.Backend.Route.Model.RouteThumbnails;

namespace Sydenor.Backend.Route
{
    /// <summary>
    /// Handles two message types as well as IRouteManager, so both handlers run while the base
    /// subscriber is active.
    /// </summary>
    public class RouteManager : EventAggregatorSubscriber, 
        IRouteManager,
        Caliburn.Micro.IHandle<ActivityUploadStatusMessage>,
        Caliburn.Micro.IHandle<RouteVideoDownloadedMessage>
    {
        #region Fields

        private readonly IBffRoutesClient routesClient;
        private readonly RouteVideoManager routeVideoManager;
        private readonly IChallengeManager challengeManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        private readonly ISydenorCache<RouteDetailContractData> routeDetailCache;
        private readonly ISydenorCache<RouteGeometryVideoPointsCacheKey, RouteGeometryVideoPointsData> routeGeometryCache;
        /// <summary>
        /// Not readonly because it is assigned inside the pace partner cache factory lambda rather
        /// than in the constructor body. GetPacePartnersAsync writes the signed cookie onto it, so
        /// the factory must have run before that method is called.
        /// </summary>
        private PacePartnerPassCacheItemProvider pacePartnerPassCacheItemProvider;
        private readonly ISydenorCache<string> pacePartnerPassesCache;
        private readonly ISydenorCache<IList<RouteCollectionContractData>> remoteCollectionsCache;
        private readonly ISydenorCache<Dictionary<string, CountryIso3166>> countriesCache;
        /// <summary>
        /// Scopes the remote collections and route detail caches and derives the favourites slug.
        /// Unlike the other constructor arguments it is not checked for null.
        /// </summary>
        private readonly string firebaseUid;
        #endregion

        #region Constructors

        public RouteManager
        (
            string firebaseUid,
            IBffRoutesClient routesClient,
            RouteVideoManager routeVideoManager,
            IChallengeManager challengeManager,
            IHttpRequestManager requestManager,
            ICurrentDateTimeProvider currentDateTimeProvider,
            ISydenorCacheBuilderFactory cacheBuilderFactory
        )
        : base(null, true)
        {
            this.firebaseUid = firebaseUid;
            this.routesClient = routesClient ?? throw new ArgumentNullException(nameof(routesClient));
            this.routeVideoManager = routeVideoManager ?? throw new ArgumentNullException(nameof(routeVideoManager));
            this.challengeManager = challengeManager ?? throw new ArgumentNullException(nameof(challengeManager));
            this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));

            if (cacheBuilderFactory == null)
            {
                throw new ArgumentNullException(nameof(cacheBuilderFactory));
            }
            
            // Remote collections are held in memory only, valid for
            // AllCollectionsSetupValidityTime and scoped per user. They are always read and
            // invalidated under the single key "UserCollectionItemId", so the whole list is
            // refetched at once.
            this.remoteCollectionsCache =
                cacheBuilderFactory.GetStringCacheBuilder<IList<RouteCollectionContractData>>(
                        "route_remote_collections_cache",
                        setup => new RouteCollectionCacheItemProvider(this.routesClient, currentDateTimeProvider, setup))
                    .WithFirebaseUid(firebaseUid)
                    .WithDefaultItemTimeValidity(AllCollectionsSetupValidityTime)
                    .WithoutSizeLimitation()
                    .WithoutPersisting()
                    .Build();

            // The countries having routes are kept in memory only, for AllCollectionsSetupValidityTime.
            this.countriesCache =
                cacheBuilderFactory.GetStringCacheBuilder<Dictionary<string, CountryIso3166>>(
                        "route_countries_cache",
                        setup => new CountriesCacheItemProvider(currentDateTimeProvider, setup, this.routesClient))
                    .WithDefaultItemTimeValidity(AllCollectionsSetupValidityTime)
                    .WithoutSizeLimitation()
                    .WithoutPersisting()
                    .Build();

            // Details are keyed by the route id as a string, persisted under the "routes" parent,
            // kept across start-up and valid for one hour. GetRouteDetailAsync with force set
            // bypasses that validity.
            this.routeDetailCache =
                cacheBuilderFactory.GetStringCacheBuilder<RouteDetailContractData>(
                        "route_detail_cache", 
                        setup => new RouteDetailCacheItemProvider(routesClient, currentDateTimeProvider, setup))
                    .WithDefaultItemTimeValidity(RouteDetailValidityTime)
                    .WithoutSizeLimitation()
                    .WithoutCleanUpOnStart()
                    .WithPersisting()
                    .WithPersistenceParents(new[] { "routes" })
                    .WithoutInvalidateDataOnStartUp()
                    .WithFirebaseUid(firebaseUid)
                    .Build();

            // Geometry is keyed by both route id and geometry URL, so a changed URL for the same
            // route creates a separate entry. Items are kept for 30 days and treated as valid for
            // 12 hours. No Firebase UID is applied to this cache.
            this.routeGeometryCache =
                cacheBuilderFactory.GetCompositeCacheBuilder<RouteGeometryVideoPointsCacheKey, RouteGeometryVideoPointsData>(
                        "route_geometry_cache", 
                        setup => new RouteGeometryCacheItemProvider(requestManager, currentDateTimeProvider, setup))
                    .WithDefaultLifeTime(RouteGeometryLifeTime)
                    .WithDefaultItemTimeValidity(RouteGeometryValidityTime)
                    .WithoutSizeLimitation()
                    .WithoutCleanUpOnStart()
                    .WithPersisting()
                    .WithPersistenceParents(new[] { "routes" })
                    .WithoutInvalidateDataOnStartUp()
                    .BuildComposite();

            // Passes are cached under the escaped pass URL built in FetchPacePartnerPassAsync,
            // persisted under "routes", with the same 30 day lifetime and 12 hour validity as
            // geometry.
            this.pacePartnerPassesCache =
                cacheBuilderFactory.GetStringCacheBuilder<string>(
                        "pace_partner_passes_cache", 
                        setup => {
                            // Keeps a reference to the provider so GetPacePartnersAsync can later
                            // hand it the signed cookie it needs for downloads.
                            pacePartnerPassCacheItemProvider = new PacePartnerPassCacheItemProvider(requestManager, currentDateTimeProvider, setup);
                            return this.pacePartnerPassCacheItemProvider;
                            })
                    .WithDefaultLifeTime(PacePartnerPassLifeTime)
                    .WithDefaultItemTimeValidity(PacePartnerPassValidityTime)
                    .WithoutSizeLimitation()
                    .WithoutCleanUpOnStart()
                    .WithPersisting()
                    .WithPersistenceParents(new[] { "routes" })
                    .WithoutInvalidateDataOnStartUp()
                    .Build();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads the detail from the cache, or refetches it when force is set, then attaches its
        /// geometry through ToRouteDetailModelAsync. That helper throws when the cache yields null
        /// and returns null when ct is cancelled after the geometry load.
        /// </summary>
        public async Task<RouteDetail> GetRouteDetailAsync(int routeId, bool force = false, CancellationToken ct = default)
        {
            string key = routeId.ToString();
            var detailData = force ? 
                await this.routeDetailCache.GetForceRefreshAsync(key, ct) : 
                await this.routeDetailCache.GetAsync(key, ct);

            return await this.ToRouteDetailModelAsync(detailData, ct);
        }

        /// <summary>
        /// Loads a creator preview entirely from disk. The preview's GeometryJsonUrl is read as a
        /// local file path, not fetched over HTTP.
        /// </summary>
        public async Task<RouteDetail> GetCreatorPreviewRouteDetail(string filePath, CancellationToken ct = default)
        {
            var previewJson = await File.ReadAllTextAsync(filePath, ct);
            var preview = JsonUtils.ToObject<RouteCreatorPreviewData>(previewJson);

            var geometryJson = await File.ReadAllTextAsync(preview.GeometryJsonUrl, ct);
            // A cancelled token returns null instead of throwing. Callers must therefore handle a
            // null detail.
            if (ct.IsCancellationRequested)
            {
                return null;
            }
            
            var geometry = JsonUtils.ToObject<RouteGeometryVideoPointsData>(geometryJson);
            return new RouteDetail( preview, geometry );
        }

        /// <summary>
        /// The countries that have routes, keyed by their translated name.
        /// </summary>
        public Task<Dictionary<string, CountryIso3166>> GetCountriesAsync(CancellationToken ct = default) =>
            this.countriesCache.GetAsync("countries", ct);

        /// <summary>
        /// Forwards every query field to the client unchanged, except the three list filters and
        /// the sort order. Each list is comma-joined, for example Countries ["NO", "SE"] becomes
        /// "NO,SE", and a null list stays null so the filter is omitted.
        /// </summary>
        public async Task<RouteSearchResult> SearchAsync(SearchQuery query, bool searchForWorkout = false, CancellationToken ct = default)
        {
            var searchResponse = await this.routesClient.SearchRoutesAsync(
                query.SearchTerm, 
                query.MinDistance,
                query.MaxDistance, 
                query.MinAscended, 
                query.MaxAscended, 
                query.MinEta, 
                query.MaxEta, 
                query.MinMaxSlope, 
                query.MaxMaxSlope, 
                query.MinAvgSlope, 
                query.MaxAvgSlope, 
                query.MinLatitude,
                query.MaxLatitude, 
                query.MinLongitude, 
                query.MaxLongitude, 
                query.CreatedBy != null ? string.Join(",", query.CreatedBy) : null, 
                query.Countries != null ? string.Join(",", query.Countries) : null, 
                query.RouteTags != null ? string.Join(",", query.RouteTags) : null, 
                query.MultiLapOnly, 
                query.InCollectionSlug, 
                query.ContentSource,
                query.CreatedByFriends,
                query.CreatedByMe,
                query.IncludeNonAR,
                searchForWorkout,
                query.Offset,
                query.Limit, 
                query.SortBy,
                query.SortOrder.ToQueryParam(),
                ct);

            var items = searchResponse?.Items;
            var totalCount = searchResponse?.TotalCount; 

            // A null or empty item list becomes an empty list, so the local collection prepend
            // below still has something to concatenate onto.
            List<IContentData> data = items.IsNullOrEmpty() ?
                new List<IContentData>() :
                items?.Select(i => i.ToContentData()).ToList();

            // When the server's metadata contains "add-local-collections", the Downloaded
            // collection tile is put in front of the results. totalCount is passed on as the
            // server reported it and does not count that tile.
            if (searchResponse.Metadata?.Contains("add-local-collections") ?? false)
            {
                var localCollections = await this.GetLocalCollectionsAsync();
                data = localCollections
                    .Select(x => new RouteCollectionTileViewModel(x))
                    .Concat(data).ToList();
            }
            
            return new RouteSearchResult(data, totalCount, searchResponse.ResultsHeaderTitle);
        }

        /// <summary>
        /// All ids go in one request as a comma-joined string, for example [12, 34] becomes
        /// "12,34". A null response yields null rather than an empty list.
        /// </summary>
        public async Task<IReadOnlyList<RouteOverview>> GetRouteOverviewsAsync(IEnumerable<int> ids, CancellationToken ct = default)
        {
            var data = await this.routesClient.GetRoutesAsync(string.Join(",", ids), ct);
            return data?.Select(r => r.ToRouteOverview()).ToList();
        }

        /// <summary>
        /// Requests a single id and throws ArgumentOutOfRangeException when the returned list is
        /// empty. Otherwise it returns the first element.
        /// </summary>
        public async Task<RouteOverview> GetRouteOverviewAsync(int id, CancellationToken ct = default)
        {
            var routeOverviews = await this.GetRouteOverviewsAsync(new [] { id }, ct);
            if (routeOverviews.Count == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(id), $"Route overview was not correctly loaded. Route Id: {{ride.RouteId}}");
            }

            return routeOverviews.FirstOrDefault();
        }

        public async Task<IReadOnlyList<RouteTagGroupData>> GetRouteSearchFilters(CancellationToken ct = default)
        {
            var tags = await routesClient.GetRouteTagsAsync(ct);
            return tags.ToRouteTags();  
        }

        /// <summary>
        /// After rating, force-refreshes the route detail cache so later reads show the new rating.
        /// The refreshed detail is discarded here.
        /// </summary>
        public async Task RateRouteAsync(int routeId, int rating, CancellationToken ct = default)
        {
            await this.routesClient.RateRouteAsync(routeId.ToString(), rating, ct);
            await this.GetRouteDetailAsync(routeId, true, ct);
        }

        /// <summary>
        /// Served through the geometry cache keyed by (routeId, url), which loads the data through
        /// the HTTP request manager on a miss.
        /// </summary>
        public Task<RouteGeometryVideoPointsData> FetchRouteGeometryVideoPointsAsync(int routeId, string url, CancellationToken ct = default)
        {
            return this.routeGeometryCache.GetAsync(new RouteGeometryVideoPointsCacheKey(routeId, url), ct);
        }

        /// <summary>
        /// Starts the remote collections lookup and both local collection builds concurrently, then
        /// waits for all three to finish.
        /// </summary>
        public async Task<IReadOnlyList<RouteCollection.Model.RouteCollection>> GetUserCollectionsAsync(CancellationToken ct = default)
        {
            var getAllCollectionsTask = this.remoteCollectionsCache.GetAsync("UserCollectionItemId", ct);
            var getDownloadedCollectionTask = this.GetCollectionAsync(RouteCollectionType.Downloaded);
            var getChallengesCollectionTask = this.GetCollectionAsync(RouteCollectionType.Challenge);
            
            await Task.WhenAll(getAllCollectionsTask, getDownloadedCollectionTask, getChallengesCollectionTask);
            
            var collections = new List<RouteCollection.Model.RouteCollection>();

            // A null or empty remote list is skipped, but the Downloaded and Challenge collections
            // are always added, even when they hold zero items.
            var allCollections = await getAllCollectionsTask;
            if (allCollections != null && allCollections.Count > 0)
            {
                collections.AddRange(allCollections.ToRouteCollections());
            }
            // Both tasks have already completed after Task.WhenAll, so Result does not block here.
            collections.Add(getDownloadedCollectionTask.Result);
            collections.Add(getChallengesCollectionTask.Result);

            // Sorted by item count, largest first. For example, counts 5 (remote), 0 (Downloaded)
            // and 3 (Challenge) come out in the order 5, 3, 0.
            return collections.OrderByDescending(c => c.ItemsCount).ToList();
        }

        /// <summary>
        /// Slugs starting with "local_" are resolved locally. For example, "local_Downloaded" has
        /// its prefix stripped and is converted to RouteCollectionType.Downloaded, and an unknown
        /// suffix throws. Any other slug is fetched remotely with the given sort key and order.
        /// </summary>
        public async Task<RouteCollectionDetail> GetCollectionDetailAsync(string slug, string sortKey = null, SortOrder sortOrder = SortOrder.Descending, CancellationToken ct = default)
        {
            var sort = new KeyValuePair<string, SortOrder>(sortKey, sortOrder);
            
            if (slug.StartsWith("local_"))
            {
                if (!EnumUtils<RouteCollectionType>.TryConvert(slug.Replace("local_", string.Empty), out var collectionType, true))
                {
                    throw new ArgumentOutOfRangeException(slug);
                }

                // The local path does not pass ct on, and it can return null when no route list is
                // produced.
                return await GetCollectionDetailAsync(collectionType, sortKey, sortOrder);
            }

            return new RouteCollectionDetail(await this.routesClient.GetRouteCollectionDetailAsync(slug, null, null, sort.Key, sort.Value.ToQueryParam(), ct));
        }

        /// <summary>
        /// Invalidates the cached remote collections after the change, so the next
        /// GetUserCollectionsAsync refetches the updated counts.
        /// </summary>
        public async Task AddToCollectionAsync(int routeId, string slug, CancellationToken ct = default)
        {
            await this.routesClient.AddRouteToCollectionAsync(slug,  routeId.ToString(), ct);
            await this.remoteCollectionsCache.InvalidateAsync("UserCollectionItemId", ct);
        }

        /// <summary>
        /// Mirrors AddToCollectionAsync: remove on the server, then invalidate the cached remote
        /// collections.
        /// </summary>
        public async Task RemoveFromCollectionAsync(int routeId, string slug, CancellationToken ct = default)
        {
            await this.routesClient.RemoveRouteFromCollectionAsync(slug,  routeId.ToString(), ct);
            await this.remoteCollectionsCache.InvalidateAsync("UserCollectionItemId", ct);
        }

        /// <summary>
        /// The favourites collection slug is derived from the Firebase UID. After adding the route,
        /// the detail is force-refreshed so its cached state matches the server.
        /// </summary>
        public async Task SetRouteAsFavouriteAsync(int routeId, CancellationToken ct = default)
        {
            var favouriteSlug = RouteCollectionUtils.GetFavouriteSlug(this.firebaseUid);
            await AddToCollectionAsync(routeId, favouriteSlug, ct);
            await this.GetRouteDetailAsync(routeId, true, ct);
        }

        /// <summary>
        /// Reverses SetRouteAsFavouriteAsync, with the same collection invalidation and forced
        /// detail refresh.
        /// </summary>
        public async Task UnsetRouteAsFavouriteAsync(int routeId, CancellationToken ct = default)
        {
            var favouriteSlug = RouteCollectionUtils.GetFavouriteSlug(this.firebaseUid);
            await RemoveFromCollectionAsync(routeId, favouriteSlug, ct);
            await this.GetRouteDetailAsync(routeId, true, ct);
        }

        /// <summary>
        /// The user's weight and FTP are sent along with the bike type. A null response gives an
        /// empty list instead of null.
        /// </summary>
        public async Task<List<RouteSegment>> GetRouteSegmentsAsync(int routeId, string bikeType, IUserProfile user, CancellationToken ct = default)
        {
            var response = await this.routesClient.GetRouteSegmentsAsync(routeId.ToString(), bikeType, user.Weight, user.Ftp, ct);
            return response?.Select(segment => new RouteSegment(segment)).ToList() ?? new List<RouteSegment>();
        }

        /// <summary>
        /// Passes the time spent on the segment to the server and wraps whatever comes back,
        /// including the leaderboards only when they are requested.
        /// </summary>
        public async Task<RouteSegmentExpectedResult> GetRouteSegmentExpectedResultAsync(string segmentId, double timeOnSegment, bool includeLeaderboards = false, CancellationToken ct = default)
        {
            var response = await this.routesClient.GetRouteSegmentExpectedResultAsync(segmentId, timeOnSegment, includeLeaderboards, ct);
            return new RouteSegmentExpectedResult(response);
        }

        /// <summary>
        /// Offset and limit are forwarded as given, so null leaves paging to the server. A null
        /// response gives an empty list.
        /// </summary>
        public async Task<List<RouteSegmentTrophy>> GetRouteSegmentTrophiesAsync(int? offset, int? limit, CancellationToken ct = default)
        {
            var response = await this.routesClient.GetRouteSegmentsTrophiesAsync(offset, limit, ct);
            return response?.Select(trophy => new RouteSegmentTrophy(trophy)).ToList() ?? new List<RouteSegmentTrophy>();
        }

        /// <summary>
        /// Besides building the pass table, this stores the response's signed cookie on the pass
        /// cache provider. FetchPacePartnerPassAsync downloads depend on that cookie, so this
        /// method must be called first.
        /// </summary>
        public async Task<PacePartnerPassTable> GetPacePartnersAsync(int routeId, string bikeType, IUserProfile user, CancellationToken ct = default)
        {
            var response = await this.routesClient.GetPacePartnerDataAsync(routeId.ToString(), bikeType, user.Weight, ct);
            this.pacePartnerPassCacheItemProvider.Cookie = response.SignedCookie;
            return new PacePartnerPassTable(response);
        }
        
        /// <summary>
        /// The URL is escaped so it can serve as a cache key, for example "a/b c" becomes
        /// "a%2Fb%20c". The cached string is then wrapped in a PacePartnerPass.
        /// </summary>
        public async Task<PacePartnerPass> FetchPacePartnerPassAsync(string url, CancellationToken ct = default)
        {
            var cacheKey = Uri.EscapeDataString(url);
            return new PacePartnerPass(await pacePartnerPassesCache.GetAsync(cacheKey, ct));
        }

        /// <summary>
        /// Builds the Downloaded collection from the local video state, taking the thumbnail from
        /// the first downloaded route. If the thumbnail lookup fails it is null, and the count is
        /// the number of ids.
        /// </summary>
        public async Task<RouteCollection.Model.RouteCollection> GetDownloadedCollectionAsync(CancellationToken ct = default)
        {
            var ids = this.GetDownloadedRoutesIds();
            var thumbnail = ids.Any() ? await this.GetRouteThumbnail(ids.First()) : null;
            return new RouteCollection.Model.RouteCollection(null, $"local_{RouteCollectionType.Downloaded}",
                RouteCollectionType.Downloaded, RouteCollectionUtils.IsCollectionEditable(RouteCollectionType.Downloaded), ids.Length, thumbnail);
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Throws on null data. Returns null if ct is cancelled after the geometry fetch, rather
        /// than returning a detail without geometry.
        /// </summary>
        private async Task<RouteDetail> ToRouteDetailModelAsync(RouteDetailContractData data, CancellationToken ct = default)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var routeGeometry =
                await this.FetchRouteGeometryVideoPointsAsync(data.Id, data.GeometryJsonUrl, ct);

            if (ct.IsCancellationRequested)
            {
                return null;
            }

            return new RouteDetail(data, routeGeometry);
        }

        /// <summary>
        /// Shared by GetUserCollectionsAsync and GetLocalCollectionsAsync. The slug is "local_"
        /// plus the enum name, which GetCollectionDetailAsync(string) later parses back into the
        /// type.
        /// </summary>
        private async Task<RouteCollection.Model.RouteCollection> GetCollectionAsync(RouteCollectionType collectionType)
        {
            var ids = await this.GetRoutesIds(collectionType); 
            var thumbnail = ids.Any() ? await this.GetRouteThumbnail(ids.First()) : null;
            return new RouteCollection.Model.RouteCollection(null, $"local_{collectionType}",
                collectionType, RouteCollectionUtils.IsCollectionEditable(collectionType), ids.Length, thumbnail);
        }

        /// <summary>
        /// Loads overviews for the local collection and sorts them only when a sort key is given.
        /// The thumbnail is taken from the first route, after sorting, that has thumbnails.
        /// </summary>
        private async Task<RouteCollectionDetail> GetCollectionDetailAsync(RouteCollectionType collectionType, string sortKey = null, SortOrder sortOrder = SortOrder.Descending)
        {
            var routes = await this.GetRoutesInfo(collectionType);
            if (routes == null)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(sortKey))
            {
                routes = OrderBy(routes, sortKey, sortOrder).ToList();
            }

            var thumbnail = routes.FirstOrDefault(x => x.Thumbnails != null)?.Thumbnails;
            var collection = new RouteCollection.Model.RouteCollection(null, $"local_{collectionType}",
                collectionType, RouteCollectionUtils.IsCollectionEditable(collectionType), routes.Count, thumbnail);
            return new RouteCollectionDetail(routes, collection);
        }

        /// <summary>
        /// Supported keys are rating, distance, eta, elevation, onlineRiders and name. Any other
        /// key returns the list in its existing order, so local collections silently ignore sort
        /// keys they do not know.
        /// </summary>
        private static IEnumerable<RouteOverview> OrderBy(IReadOnlyList<RouteOverview> list, string sortKye, SortOrder order)
        {
            switch (sortKye)
            {
                case "rating":
                    return order == SortOrder.Ascending ? list.OrderBy(x => x.Rating) : list.OrderByDescending(x => x.Rating);

                case "distance":
                    return order == SortOrder.Ascending ? list.OrderBy(x => x.DistanceMeters) : list.OrderByDescending(x => x.DistanceMeters);

                case "eta":
                    return order == SortOrder.Ascending ? list.OrderBy(x => x.EstimatedTime) : list.OrderByDescending(x => x.EstimatedTime);

                case "elevation":
                    return order == SortOrder.Ascending ? list.OrderBy(x => x.AscendedMeters) : list.OrderByDescending(x => x.AscendedMeters);

                case "onlineRiders":
                    return order == SortOrder.Ascending ? list.OrderBy(x => x.OnlineRidersCount) : list.OrderByDescending(x => x.OnlineRidersCount);

                case "name":
                    return order == SortOrder.Ascending ? list.OrderBy(x => x.Name) : list.OrderByDescending(x => x.Name);

                default:
                    return list;
            }
        }

        /// <summary>
        /// Only Downloaded and Challenge can be listed locally. Any other type throws
        /// ArgumentException.
        /// </summary>
        private async Task<IReadOnlyList<RouteOverview>> GetRoutesInfo(RouteCollectionType collectionType)
        {
            switch (collectionType)
            {
                case RouteCollectionType.Downloaded:
                    return await this.GetDownloadedRoutesInfo();

                case RouteCollectionType.Challenge:
                    return await this.GetChallengesRoutesInfo();

                default:
                    throw new ArgumentException($"{nameof(GetRoutesInfo)} does not have behaviour for {collectionType}!");
            }
        }

        /// <summary>
        /// The same two types are supported as in GetRoutesInfo. Here an unsupported type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private async Task<int[]> GetRoutesIds(RouteCollectionType collectionType)
        {
            switch (collectionType)
            {
                case RouteCollectionType.Downloaded:
                    return this.GetDownloadedRoutesIds();

                case RouteCollectionType.Challenge:
                    return await this.GetChallengesRoutesIds();

                default:
                    throw new ArgumentOutOfRangeException(nameof(collectionType), $"{nameof(GetRoutesIds)} does not have behaviour for {collectionType}!");
            }
        }

        /// <summary>
        /// Skips the network call entirely when nothing is downloaded and returns an empty list.
        /// </summary>
        private async Task<IReadOnlyList<RouteOverview>> GetDownloadedRoutesInfo()
        {
            int[] ids = this.GetDownloadedRoutesIds();
            return ids.Any() ? 
                await this.GetRouteOverviewsAsync(ids) : 
                new List<RouteOverview>();
        }

        /// <summary>
        /// A route counts as downloaded while its video download is Done, Paused or Running. Routes
        /// in any other status are left out, so interrupted or failed downloads do not appear.
        /// </summary>
        private int[] GetDownloadedRoutesIds()
        {
            return this.routeVideoManager.GetVideoInfos()
                .Where(v =>
                    this.routeVideoManager.GetVideoDownloadStatus(v.RouteId) is RouteVideoDownloadStatus.Done or RouteVideoDownloadStatus.Paused or RouteVideoDownloadStatus.Running)
                .Select(v => v.RouteId).ToArray();
        }
        
        /// <summary>
        /// Like GetDownloadedRoutesInfo, no request is made when there are no challenge routes.
        /// </summary>
        private async Task<IReadOnlyList<RouteOverview>> GetChallengesRoutesInfo()
        {
            int[] ids = await this.GetChallengesRoutesIds();
            return ids.Any() ? 
                await this.GetRouteOverviewsAsync(ids): 
                new List<RouteOverview>();
        }

        /// <summary>
        /// Asks for all current challenges the user is registered for that are not completed. It
        /// then keeps challenges whose window contains now, inclusive at both ends, and takes the
        /// unfinished route segments. Distinct removes repeats: challenge A with routes 7 and 9
        /// plus challenge B with route 7 gives [7, 9].
        /// </summary>
        private async Task<int[]> GetChallengesRoutesIds()
        {
            var now = this.currentDateTimeProvider.GetNow();
            var filter = ChallengesQueryFilter.CreateAllActualChallengesWithRegistrationFilter(true);
            filter.IsCompleted = false;
            var challenges = await this.challengeManager.GetChallengesAsync(filter);
            return challenges
                .Where(c => now >= c.DateFrom && now <= c.DateTo)
                .SelectMany(c => c.ChallengeSegments)
                .Where(cs => cs.SegmentType == ChallengeSegmentType.Route && !cs.Finished)
                .Select(cs => cs.RouteId)
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// Any failure, including the empty-result exception from GetRouteOverviewAsync, is logged
        /// as a warning and turned into a null thumbnail. This keeps a collection tile from failing
        /// to build because its thumbnail could not be loaded.
        /// </summary>
        private async Task<RouteThumbnails> GetRouteThumbnail(int routeId)
        {
            try
            {
                var route = await this.GetRouteOverviewAsync(routeId);
                return route.Thumbnails;
            }
            catch (Exception e)
            {
	            Log.Warn(e, $"{{MethodMame}} - Failed to load routeOveriew for routeId: {{RouteId}} ", nameof(GetRouteThumbnail), routeId);
                return null;
            }
        }

        /// <summary>
        /// Only the Downloaded collection is offered here. This is what SearchAsync prepends when
        /// the server asks for local collections.
        /// </summary>
        private async Task<IReadOnlyList<RouteCollection.Model.RouteCollection>> GetLocalCollectionsAsync()
        {
            var localCollection = await this.GetCollectionAsync(RouteCollectionType.Downloaded);
            return new List<RouteCollection.Model.RouteCollection>() { localCollection };
        }
        #endregion
        
        #region IHandle Implementation

        /// <summary>
        /// Only an upload in the Uploading state with a route id invalidates that route's cached
        /// detail. The invalidation runs without being awaited, so the handler returns immediately.
        /// </summary>
        void Caliburn.Micro.IHandle<ActivityUploadStatusMessage>.Handle(ActivityUploadStatusMessage activityUploadStatusMessage)
        {
            if (activityUploadStatusMessage.State != ActivityUploadState.Uploading)
            {
                return;
            }

            if (!activityUploadStatusMessage.RouteId.HasValue)
            {
                return;
            }

            SafeAsyncCallExtension.AsyncCall(this.routeDetailCache.InvalidateAsync(activityUploadStatusMessage.RouteId.Value.ToString()));
        }

        /// <summary>
        /// A null message is ignored. Otherwise the route is added to or removed from the
        /// "local_Downloaded" slug through the same methods used for server collections, each
        /// started without being awaited.
        /// </summary>
        void Caliburn.Micro.IHandle<RouteVideoDownloadedMessage>.Handle(RouteVideoDownloadedMessage message)
        {
            if (message == null)
            {
                return;
            }

            if (message.Removed)
            {
                SafeAsyncCallExtension.AsyncCall(this.RemoveFromCollectionAsync(message.RouteId, "local_Downloaded"));
            }
            else
            {
                SafeAsyncCallExtension.AsyncCall(this.AddToCollectionAsync(message.RouteId, "local_Downloaded"));
            }
        }

        #endregion
        
        #region Fields

        private static readonly ILogger Log = SydenorLogger.GetLogger();
        
        /// <summary>
        /// Route details and the collections setup are treated as valid for one hour. Geometry and
        /// pace partner passes stay valid for 12 hours and are kept for 30 days.
        /// </summary>
        private static readonly TimeSpan RouteDetailValidityTime = TimeSpan.FromHours(1);
        private static readonly TimeSpan RouteGeometryLifeTime = TimeSpan.FromDays(30);
        private static readonly TimeSpan RouteGeometryValidityTime = TimeSpan.FromHours(12);
        private static readonly TimeSpan PacePartnerPassLifeTime = TimeSpan.FromDays(30);
        private static readonly TimeSpan PacePartnerPassValidityTime = TimeSpan.FromHours(12);
        private static readonly TimeSpan AllCollectionsSetupValidityTime = TimeSpan.FromHours(1);
        #endregion
    }
}
