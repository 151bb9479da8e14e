/*
 * Builds the route-related screen content: the dashboard's route tab, swim lane detail pages,
 * dashboard swim lanes and the parts of a route detail page. SetSupportedContent maps each address
 * to a factory lambda. The lambda fetches routes from the route or recommendation manager, turns
 * them into containers with ToContainerData, and wraps them in a swim lane or detail container.
 * When a preload flag is false, items are left null for later filling. Composite pages ask
 * GetContentContainerAsync for child containers by component id, and the route detail page fills
 * its children itself. Refresh messages turn into container update messages, and RefreshAsync
 * drives an hourly re-fetch of trending routes.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.Common.Interfaces;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Recommendation;
using Sydenor.Backend.Recommendation.Messages;
using Sydenor.Backend.Recommendation.Model;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Messages;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.FeatureFlags;
using Sydenor.UI.Utils;

namespace Sydenor.Backend.Route.Content
{
    /// <summary>
    /// The base class keeps the address-to-factory registrations, the current address and the
    /// update publishing. The three IHandle implementations react to refresh messages from the
    /// managers.
    /// </summary>
    public class RouteContentProvider : SubContentProvider,
        IRefreshable,
        Caliburn.Micro.IHandle<RouteDetailRefreshedMessage>,
        Caliburn.Micro.IHandle<RecommendedRoutesRefreshedMessage>,
        Caliburn.Micro.IHandle<TrendingRoutesRefreshedMessage>
    {
        private readonly IRouteManager routeManager;
        private readonly RecommendationManager recommendationManager;
        /// <summary>
        /// Created in the constructor with TryRefreshTrendingRoutes as its action. It is only run
        /// from RefreshAsync, so no refresh happens while another screen is current.
        /// </summary>
        private readonly SchedulePolicyAsync trendingRoutesPeriodicRefresh;
        /// <summary>
        /// Read for the IronManSwimlanes, SXPlayer and AdaptiveVideoResolution flags. Each read
        /// passes false as the default, so a flag with no value keeps its feature off.
        /// </summary>
        private readonly IFeatureFlagManager featureFlagManager;

        /// <summary>
        /// The route and recommendation managers are null-checked and throw ArgumentNullException.
        /// The feature flag manager is stored as given.
        /// </summary>
        public RouteContentProvider(
            IRouteManager routeManager, 
            RecommendationManager recommendationManager,
            IFeatureFlagManager featureFlagManager)
        {
            this.routeManager = routeManager ?? throw new ArgumentNullException(nameof(routeManager));
            this.recommendationManager =
                recommendationManager ?? throw new ArgumentNullException(nameof(recommendationManager));
            this.featureFlagManager = featureFlagManager;

            // The schedule takes seconds, so the trending routes refresh at most once per hour.
            trendingRoutesPeriodicRefresh =
                SchedulePolicyFactory.ClockSchedulePolicyAsync((int) TimeSpan.FromHours(1).TotalSeconds, TryRefreshTrendingRoutes);
        }

        /// <summary>
        /// Does nothing when no address is current or when the current address differs from the
        /// dashboard route tab page. Otherwise it runs the trending refresh only if the hourly
        /// schedule says it is due. CancellationToken.None means this run cannot be cancelled by
        /// the caller.
        /// </summary>
        async Task IRefreshable.RefreshAsync()
        {
            if (CurrentAddress == null)
            {
                return;
            }

            if (CurrentAddress.Equals(AddressRegistry.DashboardAddress.RouteTab.Page))
            {
                await trendingRoutesPeriodicRefresh.RunIfScheduled(CancellationToken.None);
            }
        }

        /// <summary>
        /// Two shapes of registration follow. SwimLaneDetailAddress entries build a full detail
        /// page and get the started, unawaited items task. Dashboard and detail-part entries take a
        /// preload flag: true fetches the items now, false passes null so the container is filled
        /// later.
        /// </summary>
        protected override void SetSupportedContent()
        {
            // GetRoutesAsync is called without await, so the fetch starts at once and its task is
            // handed to GetSwimLaneDetailAsync. With addShowMore left at false, fetchFunc receives
            // true.
            AddContainerSupport(AddressRegistry.SwimLaneDetailAddress.HomeTab.RecommendedRoutes,
                async (address, _, ct) =>
                    await GetSwimLaneDetailAsync(
                        address: address,
                        title: I18n.Get("HomeSwimLineRecommendedRoutes"),
                        swimLaneItems: GetRoutesAsync(
                            address,
                            fetchFunc: recommendationManager.GetHomeTrendingRoutesAsync,
                            ct: ct),
                        containerSize: SwimLanePresentationStyle.Medium,
                        showLoadMore: true)
            );
            AddContainerSupport(AddressRegistry.SwimLaneDetailAddress.RouteTab.LastSydenorRoutes,
                async (address, _, ct) =>
                    await GetSwimLaneDetailAsync(
                        address: address,
                        title: I18n.Get("LatestSydenorOfficialRoutesRoutesSectionSwimLaneTitle"),
                        swimLaneItems: GetRoutesAsync(
                            address, 
                            recommendationManager.GetLatestSydenorRoutesAsync, 
                            ct: ct),
                        containerSize: SwimLanePresentationStyle.Medium,
                        showLoadMore: true)
                );
            // IronMan and trending detail pages pass showLoadMore false. The IronMan address still
            // gets its own range-based load more handler further down.
            AddContainerSupport(AddressRegistry.SwimLaneDetailAddress.RouteTab.IronManRoutes,
                async (address, _, ct) =>
                    await GetSwimLaneDetailAsync(
                        address: address,
                        title: I18n.Get("IronManRoutesRoutesSectionSwimLaneTitle"),
                        swimLaneItems: GetIronManRoutesAsync(
                            address,
                            ct: ct),
                        containerSize: SwimLanePresentationStyle.Medium,
                        showLoadMore: false)
                );
            AddContainerSupport(AddressRegistry.SwimLaneDetailAddress.RouteTab.TrendingRoutes,
                async (address, _, ct) =>
                    await GetSwimLaneDetailAsync(
                        address: address,
                        title: I18n.Get("TrendingRoutesRoutesSectionSwimLaneTitle"),
                        swimLaneItems: GetTrendingRoutesAsync(
                            address,
                            ct: ct),
                        containerSize: SwimLanePresentationStyle.Medium,
                        showLoadMore: false)
            );
            AddContainerSupport(AddressRegistry.SwimLaneDetailAddress.RouteTab.RecommendedRoutes,
                async (address, _, ct) =>
                    await GetSwimLaneDetailAsync(
                        address: address,
                        title: I18n.Get("RecommendedRoutesRouteSectionSwimLaneTitle"),
                        swimLaneItems: GetRoutesAsync(
                            address,
                            fetchFunc: recommendationManager.GetRouteSectionTrendingRoutesAsync,
                            ct: ct),
                        containerSize: SwimLanePresentationStyle.Medium,
                        showLoadMore: true)
            );
            // The route detail page and the dashboard route tab are composites. Their factories
            // build and order child containers rather than fetching a list directly.
            AddContainerSupport(AddressRegistry.DetailAddress.Route.Page,
                async (address, _, ct) => await CreateRouteDetailContentContainer(address, ct));
            AddContainerSupport(AddressRegistry.DashboardAddress.RouteTab.Page,
                async (address, _, ct) => await CreateDashboardRouteTabContentContainer(address, ct));
            // Only this route tab swim lane uses the Large presentation size; the other dashboard
            // swim lanes use Medium. When preloaded, addShowMore true makes GetRoutesAsync call
            // the fetch with false and append a show-more entry.
            AddContainerSupport(AddressRegistry.DashboardAddress.RouteTab.RouteTabRecommendedRoutesSwimlane,
                async (address, preload, ct) => ContentContainerFactory.CreateSwimLane(
                    address: address,
                    title: I18n.Get("RecommendedRoutesRouteSectionSwimLaneTitle"),
                    swimLaneItems: preload
                        ? await GetRoutesAsync(address, recommendationManager.GetRouteSectionTrendingRoutesAsync, true, ct)
                        : null,
                    containerSize: SwimLanePresentationStyle.Large,
                    preloadContent: preload,
                    addLoadMore: true)
            );

            AddContainerSupport(AddressRegistry.DashboardAddress.RouteTab.IronManRoutesSwimlane,
                async (address, preload, ct) => ContentContainerFactory.CreateSwimLane(
                    address: address,
                    title: I18n.Get("IronManRoutesRoutesSectionSwimLaneTitle"),
                    swimLaneItems: preload
                        ? await GetIronManRoutesAsync(address, true, ct)
                        : null,
                    containerSize: SwimLanePresentationStyle.Medium,
                    preloadContent: preload,
                    addLoadMore: true)
            );
            AddContainerSupport(AddressRegistry.DashboardAddress.RouteTab.TrendingRoutesSwimlane,
                async (address, preload, ct) => ContentContainerFactory.CreateSwimLane(
                    address: address,
                    title: I18n.Get("TrendingRoutesRoutesSectionSwimLaneTitle"),
                    swimLaneItems: preload
                        ? await GetTrendingRoutesAsync(address, true, ct)
                        : null,
                    containerSize: SwimLanePresentationStyle.Medium,
                    preloadContent: preload,
                    addLoadMore: true)
            );

            AddContainerSupport(AddressRegistry.DashboardAddress.RouteTab.LatestRoutesSwimlane,
                async (address, preload, ct) => ContentContainerFactory.CreateSwimLane(
                    address: address,
                    title: I18n.Get("LatestSydenorOfficialRoutesRoutesSectionSwimLaneTitle"),
                    swimLaneItems: preload
                        ? await GetRoutesAsync(
                            address, 
                            recommendationManager.GetLatestSydenorRoutesAsync, 
                            true, 
                            ct)
                        : null,
                    containerSize: SwimLanePresentationStyle.Medium,
                    preloadContent: preload,
                    addLoadMore: true)
            );

            // Same recommendation fetch as the home tab swim lane detail page. The difference is
            // that the dashboard form preloads with addShowMore true, while the detail form does
            // not.
            AddContainerSupport(AddressRegistry.DashboardAddress.HomeTab.HomeTabRecommendedRoutesSwimlane,
                async (address, preload, ct) => ContentContainerFactory.CreateSwimLane(
                    address: address,
                    title: I18n.Get("HomeSwimLineRecommendedRoutes"),
                    swimLaneItems: preload
                        ? await GetRoutesAsync(
                            address, 
                            recommendationManager.GetHomeTrendingRoutesAsync, 
                            true, 
                            ct)
                        : null,
                    containerSize: SwimLanePresentationStyle.Medium,
                    preloadContent: preload,
                    addLoadMore: true));
            // The similar routes swim lane offers no load more. Its fetch needs a route detail
            // address, because it reads the route-id parameter from it.
            AddContainerSupport(AddressRegistry.DetailAddress.Route.AlternativeRoutes,
                async (address, preload, ct) => ContentContainerFactory.CreateSwimLane(
                    address: address,
                    title: I18n.Get("RouteDetailSimilarRoutesSwimLaneTitle"),
                    swimLaneItems: preload
                        ? await GetSimilarRoutesAsync(address, ct)
                        : null,
                    containerSize: SwimLanePresentationStyle.Medium,
                    preloadContent: preload,
                    addLoadMore: false));
            // When preloaded, the header, profile, buttons and data table each call
            // GetRouteDetailContentAsync themselves. Inside CreateRouteDetailContentContainer they
            // are created with preload false and filled from one shared fetch.
            AddContainerSupport(AddressRegistry.DetailAddress.Route.Header,
                async (address, preload, ct) => ContentContainerFactory.CreateDetailPageHeader(
                    address,
                    preload ? await GetRouteDetailContentAsync(address, ct) : null));
            AddContainerSupport(AddressRegistry.DetailAddress.Route.RouteProfile,
                async (address, preload, ct) => ContentContainerFactory.CreateDetailPageRouteProfile(
                    address,
                    preload ? await GetRouteDetailContentAsync(address, ct) : null));

            AddContainerSupport(AddressRegistry.DetailAddress.Route.ActionButtons,
                async (address, preload, ct) => ContentContainerFactory.CreateDetailPageButtons(
                    address,
                    preload ? await GetRouteDetailContentAsync(address, ct) : null));

            AddContainerSupport(AddressRegistry.DetailAddress.Route.DataTable,
                async (address, preload, ct) => ContentContainerFactory.CreateDetailPageDataTable(
                    address,
                    preload ? await GetRouteDetailContentAsync(address, ct) : null));

            // These three swim lane detail addresses share LoadMoreAsync, which only accepts a
            // TokenLoadMoreContext. Note that the handler comes first in this overload but second
            // in the IronMan registration below.
            AddLoadMoreSupport(async (address, context, ct) => await LoadMoreAsync(address, context, ct),
                AddressRegistry.SwimLaneDetailAddress.RouteTab.RecommendedRoutes, 
                AddressRegistry.SwimLaneDetailAddress.RouteTab.LastSydenorRoutes,
                AddressRegistry.SwimLaneDetailAddress.HomeTab.RecommendedRoutes);
            // The IronMan routes page in one-off ranges, so its handler needs a
            // RangeLoadMoreContext instead of a token.
            AddLoadMoreSupport(AddressRegistry.SwimLaneDetailAddress.RouteTab.IronManRoutes,
                async (address, context, ct) => await LoadMoreIronManRoutesAsync(address, context, ct));
            // When preloaded, the video part fetches the route detail again through
            // GetRouteDetailVideo.
            AddContainerSupport(AddressRegistry.DetailAddress.Route.Video,
                async (address, preload, ct) => ContentContainerFactory.CreateDetailPageVideo(
                    address,
                    preload ? await GetRouteDetailVideo(address, ct) : null));
        }

        /// <summary>
        /// Any context other than TokenLoadMoreContext throws ArgumentException. The token version
        /// is adapted to the fetchFunc shape by ignoring both lambda arguments and using the outer
        /// ct. addShowMore stays false, so no show-more entry is added to the next page.
        /// </summary>
        private async Task<IReadOnlyList<IContentContainer>> LoadMoreAsync(IAddressable address, ILoadMoreContext loadMore, CancellationToken ct = default)
        {
            if (loadMore is not TokenLoadMoreContext tokenLoadMore)
            {
                throw new ArgumentException($"The load more context is not supported: {loadMore}!");
            }

            return await GetRoutesAsync(
                address,
                async (_, token) => await recommendationManager.GetNextRecommendedRoutesAsync(tokenLoadMore, ct),
                ct: ct);
        }

        /// <summary>
        /// Throws unless the address is a dashboard address whose active tab is the route tab. The
        /// result keeps the children in list order.
        /// </summary>
        private async Task<PageCompositeContentContainer> CreateDashboardRouteTabContentContainer(
            IAddressable address,
            CancellationToken ct = default)
        {
            if (address is not DashboardScreenAddress dashboardAddress ||
                dashboardAddress.ActiveTab != DashboardScreenTab.RouteTab)
            {
                throw new ArgumentException($"The container factory method does not support given address: {address}!");
            }

            // Base order: recommended (preloaded), global collections, trending, user collections,
            // latest. The two collection lanes are built here with null items: global collections
            // marked preloaded and user collections not.
            var routes = new List<IContentContainer>
            {
                await GetContentContainerAsync(
                    address: address.WithComponent("RecommendedRoutesSectionSwimLaneContainerId"),
                    preload: true,
                    ct: ct),
                ContentContainerFactory.CreateSwimLane(
                    address: address.WithComponent("RouteGlobalCollections"),
                    title: I18n.Get("SydenorGlobalCollectionsRoutesSectionSwimLaneTitle"),
                    swimLaneItems: null,
                    containerSize: SwimLanePresentationStyle.MediumSquare,
                    preloadContent: true,
                    addLoadMore: false),
                await GetContentContainerAsync(
                    address: address.WithComponent("TrendingRoutesContainerId"), 
                    preload: false,
                    ct: ct),
                ContentContainerFactory.CreateSwimLane(
                    address: address.WithComponent("RouteUserCollections"),
                    title: I18n.Get("MyCollectionsRoutesSectionSwimLaneTitle"),
                    swimLaneItems: null,
                    containerSize: SwimLanePresentationStyle.MediumSquare,
                    preloadContent: false,
                    addLoadMore: false),
                await GetContentContainerAsync(
                    address: address.WithComponent("LastSydenorRoutesSwimLaneContainerId"),
                    preload: false,
                    ct: ct)
            };

            if (featureFlagManager.GetBool(FeatureFlag.IronManSwimlanes, false))
            {

                // Index 2 puts the IronMan lane after global collections and before trending. The
                // order becomes recommended, global, IronMan, trending, user collections, latest.
                routes.Insert(
                    2,
                    await GetContentContainerAsync(
                        address: address.WithComponent("IronManRoutesContainerId"),
                        preload: false,
                        ct: ct));
            }

            return new PageCompositeContentContainer(
                containerAddress: dashboardAddress,
                containers: routes);
        }

        /// <summary>
        /// The route detail is fetched once here and pushed into the child containers afterwards,
        /// instead of each child fetching it. GetRouteDetailContentAsync also throws for any
        /// address outside the route detail screen.
        /// </summary>
        private async Task<PageCompositeContentContainer> CreateRouteDetailContentContainer(IAddressable address, CancellationToken ct = default)
        {
            if (address is not RouteDetailScreenAddress addr)
            {
                throw new ArgumentException($"The container factory method does not support given address: {address}!");
            }
            var contentData = await GetRouteDetailContentAsync(addr, ct);
            VideoViewModel? videoData = null;
            // The video lookup runs only for routes that report a video. It costs a second
            // GetRouteDetailAsync call.
            if (contentData.HasVideo)
            {
                videoData = await GetRouteDetailVideo(addr, ct);
            }

            // The page background uses the large thumbnail of the route just fetched.
            var meta = new ContentContainerMetaData(
                backgroundImage: new BackgroundImageViewModel(contentData.Thumbnails.Large.ToString()));

            // Children are requested with preload false so they do not fetch on their own. The
            // loop below gives them contentData instead.
            var containers = new List<IContentContainer>
            {
                await GetContentContainerAsync(
                    address.WithComponent("HeaderContainerId"), preload: false, ct: ct),
                await GetContentContainerAsync(
                    address.WithComponent("RouteProfileContainerId"), preload: false, ct: ct),
                await GetContentContainerAsync(
                    address.WithComponent("ActionButtonsContainerId"), preload: false, ct: ct),
                await GetContentContainerAsync(
                    address.WithComponent("DataTableContainerId"), preload: false, ct: ct),
            };

            // The video part is added only if all three hold: the SXPlayer flag is on, the route
            // has a video, and FFmpeg is supported. Without FFmpeg support a route with video
            // still shows no video container.
            if (featureFlagManager.GetBool(FeatureFlag.SXPlayer, false) && 
                contentData.HasVideo &&
                FFmpegHelperApp.IsFFmpegSupported)
            {
                containers.Add(await GetContentContainerAsync(
                    address.WithComponent("VideoContainerId"),
                    false,
                    ct: ct));
            }
            
            // Alternatives always come last. They are not a route detail data container, so the
            // loop below leaves them unfilled.
            containers.Add(await GetContentContainerAsync(
                address.WithComponent("SelectRouteAlternativesContainerId"), false,
                ct: ct));
            
            // Each child is matched by type. Route detail data containers get contentData, and a
            // video container gets videoData only when it was fetched. Every other child is left
            // unchanged.
            containers.ForEach(c =>
            {
                switch (c)
                {
                    case BaseDataContentContainer<RouteDetailViewModel> b: 
                        b.SetData(contentData);
                        break;
                    case DetailPageDataVideoContainer<VideoViewModel> d when videoData != null: 
                        d.SetData(videoData);
                        break;
                }
            });

            return new PageCompositeContentContainer(
                containerAddress: addr,
                containers: containers,
                containerMetaData: meta);
        }

        /// <summary>
        /// fetchFunc receives the inverse of addShowMore. For example, a dashboard preload passes
        /// true, so fetchFunc(false, ct) runs and the result is converted with the show-more entry
        /// enabled. A detail page passes false, so fetchFunc(true, ct) runs with no show-more
        /// entry.
        /// </summary>
        private static async Task<List<IContentContainer>> GetRoutesAsync(
            IAddressable address,
            Func<bool, CancellationToken, Task<IReadOnlyList<RouteOverview>>> fetchFunc,
            bool addShowMore = false,
            CancellationToken ct = default
        ) => (await fetchFunc(!addShowMore, ct))
            .ToContainerData(address, addShowMore);

        /// <summary>
        /// Goes to the route manager, not the recommendation manager. The same call is what the
        /// hourly refresh repeats.
        /// </summary>
        private async Task<List<IContentContainer>> GetTrendingRoutesAsync(
            IAddressable addr,
            bool addShowMore = false,
            CancellationToken ct = default
        ) => (await routeManager.GetTrendingRoutesAsync(ct)).ToContainerData(addr, addShowMore);
        
        private async Task<List<IContentContainer>> GetIronManRoutesAsync(
            IAddressable addr,
            bool addShowMore = false,
            CancellationToken ct = default
        ) => (await routeManager.GetIronManRoutesAsync(ct: ct)).ToContainerData(addr, addShowMore);

        /// <summary>
        /// Anything but a RangeLoadMoreContext throws ArgumentException. Offset and Limit from the
        /// context go straight to the manager. The result is converted without the show-more
        /// argument.
        /// </summary>
        private async Task<IReadOnlyList<IContentContainer>> LoadMoreIronManRoutesAsync(IAddressable address,
            ILoadMoreContext loadMore, CancellationToken ct = default)
        {
            if (loadMore is not RangeLoadMoreContext rangeLoadMoreContext)
            {
                throw new ArgumentException($"The load more context is not supported: {loadMore}!");
            }
            return (await routeManager.GetIronManRoutesAsync(
                    offset: rangeLoadMoreContext.Offset,
                    limit: rangeLoadMoreContext.Limit,
                    ct))
                .ToContainerData(address);
        }

        /// <summary>
        /// Accepts only addresses of the route detail screen and reads the integer route-id
        /// parameter from them. A recommendation id is attached when the address carries one.
        /// </summary>
        private async Task<RouteDetailViewModel> GetRouteDetailContentAsync(IAddressable address, CancellationToken ct = default)
        {
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.Route.Page))
            {
                throw new ArgumentException($"The data fetch method does not support given address: {address}!");
            }
            var routeId = address.GetParameter<int>("route-id");
            var routeDetail = await routeManager.GetRouteDetailAsync(routeId, ct);

            // Stays null when the address does not implement IWithRecommendationId. The debug log
            // is built only when debug logging is enabled.
            string recommendationId = null;
            if (address as IWithRecommendationId is { } withMaybeRecommendationId)
            {
                recommendationId = withMaybeRecommendationId.RecommendationId;
            }
            else if (Log.IsDebugEnabled)
            {
                Log.Debug("The address [{Address}] does not contain recommendation id!", address);
            }

            return new RouteDetailViewModel(routeDetail, recommendationId);
        }

        /// <summary>
        /// Unlike the other detail fetches, this one does not check the screen; it reads route-id
        /// directly. The thumbnail uses a null-conditional access, and the final constructor
        /// argument is null.
        /// </summary>
        private async Task<VideoViewModel> GetRouteDetailVideo(IAddressable address, CancellationToken ct = default)
        {
            var routeId = address.GetParameter<int>("route-id");
            var routeDetail = await routeManager.GetRouteDetailAsync(routeId, ct);

            return new VideoViewModel(GetRouteVideoUrls(routeDetail), I18n.Get("ContentContainerVideoPreview"),
                routeDetail?.RouteOverview.Thumbnails.Large.ToString(), null);
        }

        /// <summary>
        /// Throws for addresses outside the route detail screen. Otherwise it asks the
        /// recommendation manager for routes similar to the route-id and converts them.
        /// </summary>
        private async Task<List<IContentContainer>> GetSimilarRoutesAsync(IAddressable address, CancellationToken ct = default)
        {
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.Route.Page))
            {
                throw new ArgumentException($"The data fetch method does not support given address: {address}!");
            }

            var routeId = address.GetParameter<int>("route-id");

            return (await recommendationManager.GetRouteDetailSimilarRoutesAsync(routeId, ct)).ToContainerData(address);
        }

        /// <summary>
        /// The fetched list is discarded; the call is made only for its effect in the route
        /// manager. Any exception, cancellation included, is caught and reported as a Failed result
        /// rather than thrown to the schedule.
        /// </summary>
        private async Task<ScheduledActionResult> TryRefreshTrendingRoutes(CancellationToken ct)
        {
            try
            {
                await routeManager.GetTrendingRoutesAsync(ct);

                return ScheduledActionResultFactory.Successful;
            }
            catch
            {
                return ScheduledActionResultFactory.Failed;
            }
        }

        /// <summary>
        /// With AdaptiveVideoResolution on, every video GetVideos returns for quality value 1080
        /// becomes one URL in the list. With the flag off, only the single video from
        /// GetVideoForQuality is used, wrapped in a one-element list. Either path returns null when
        /// nothing is found.
        /// </summary>
        private List<string>? GetRouteVideoUrls(RouteDetail? routeDetail)
        {
            if (featureFlagManager.GetBool(FeatureFlag.AdaptiveVideoResolution, false))
            {
                
                var videos = routeDetail.GetVideos(1080);
                if (videos == null)
                {
                    return null;
                }

                return videos.Select(v => v.Url).ToList();
            }

            var video = routeDetail.GetVideoForQuality(1080)?.Url;
            if (video == null)
            {
                return null;
            }

            return new List<string>() { video };
        }

        /// <summary>
        /// Ignores a null message or a message without route detail. Otherwise it asks for an
        /// update of the detail page addressed by that route's id.
        /// </summary>
        void Caliburn.Micro.IHandle<RouteDetailRefreshedMessage>.Handle(RouteDetailRefreshedMessage message)
        {
            if (message?.RouteDetail == null)
            {
                return;
            }

            PublishContainerUpdateMessage(new RouteDetailScreenAddress(message.RouteDetail.Id));
        }

        void Caliburn.Micro.IHandle<RecommendedRoutesRefreshedMessage>.Handle(RecommendedRoutesRefreshedMessage message)
        {
            if (message == null)
            {
                return;
            }

            // Maps a recommendation scenario to the relative container id of its swim lane.
            // Unknown scenarios map to null and are dropped below.
            // RecommendedRoutesSectionSwimLaneContainerId and LastSydenorRoutesSwimLaneContainerId
            // match the component ids used on the dashboard route tab.
            var containerId = message.Scenario switch
            {
                "Dashboard-TrendingRoutes" => "HomeTabRecommendedRoutesSwimLaneContainerId",
                "RouteSection-TrendingRoutes" => "RecommendedRoutesSectionSwimLaneContainerId",
                "LatestSydenorRoutes" => "LastSydenorRoutesSwimLaneContainerId",
                _ => null
            };

            if (containerId == null)
            {
                return;
            }

            PublishContainerUpdateMessage(
                new ContentContainerAddress(containerId, null, AddressType.RelativeAddress));
        }

        /// <summary>
        /// Publishes on every message without looking at its content. The relative id matches the
        /// trending component built into the dashboard route tab.
        /// </summary>
        void Caliburn.Micro.IHandle<TrendingRoutesRefreshedMessage>.Handle(TrendingRoutesRefreshedMessage message)
        {
            PublishContainerUpdateMessage(new ContentContainerAddress(
                "TrendingRoutesContainerId",
                null, AddressType.RelativeAddress));
        }
    }
}
