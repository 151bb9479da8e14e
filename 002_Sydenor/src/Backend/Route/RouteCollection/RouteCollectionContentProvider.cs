/*
 * Builds the content containers for route collections: swim lanes on the dashboard route and home
 * tabs, a global-collections swim lane detail, and the collection detail page with paging.
 * SetSupportedContent maps each address to an async factory that fetches collections from the
 * route collection manager, turns them into tile containers and wraps them in a swim lane or
 * detail container. Paging goes through LoadMoreAsync and is offered only for slugs without the
 * local prefix. Refresh messages and the weekly goal manager's CacheInvalidated event publish
 * container update messages; the event subscription made in the constructor is removed in
 * DoDisposeUnmanaged.
 */
using Sydenor.Backend.Translation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Route.RouteCollection.Content.Container;
using Sydenor.Backend.Route.RouteCollection.Model;
using Sydenor.Backend.Route.Video;
using Sydenor.Backend.Sort;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Content;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.WeeklyGoal;
using Sydenor.Backend.WeeklyGoal.Content;
using Sydenor.Backend.WeeklyGoal.Model;
using PeldaRia.Utils;
using Sydenor.Backend.Route.Messages;


namespace Sydenor.Backend.Route.RouteCollection
{
    /// <summary>
    /// Subscribes to three refresh messages; two are implemented explicitly and
    /// WeeklyGoalClaimedMessage publicly, so only that handler can be called through the class
    /// itself.
    /// </summary>
    public class RouteCollectionContentProvider
    : SubContentProvider,
    Caliburn.Micro.IHandle<RouteCollectionsRefreshMessage>,
    Caliburn.Micro.IHandle<RouteCollectionRefreshMessage>,
    Caliburn.Micro.IHandle<WeeklyGoalClaimedMessage>
    {
        private readonly IRouteCollectionManager routeCollectionManager;
        private readonly WeeklyGoalManager weeklyGoalsManager;
        private readonly IWorkoutManager workoutManager;
        private readonly RouteVideoManager routeVideoManager;
        /// <summary>
        /// A collection slug starting with this prefix gets no load-more: CanLoadMore reports false
        /// and LoadMoreAsync throws for it.
        /// </summary>
        private const string LocalCollectionPrefix = "local_";

        #region Life cycle

        public RouteCollectionContentProvider(IRouteCollectionManager routeCollectionManager, WeeklyGoalManager weeklyGoalsManager, IWorkoutManager workoutManager, RouteVideoManager routeVideoManager)
        {
            this.routeCollectionManager = routeCollectionManager ?? throw new ArgumentNullException(nameof(routeCollectionManager));
            this.weeklyGoalsManager = weeklyGoalsManager ?? throw new ArgumentNullException(nameof(weeklyGoalsManager));
            this.workoutManager = workoutManager ?? throw new ArgumentNullException(nameof(workoutManager));
            this.routeVideoManager = routeVideoManager ?? throw new ArgumentNullException(nameof(routeVideoManager));

            // The weekly goal manager keeps a reference to this provider through this handler
            // until DoDisposeUnmanaged detaches it.
            this.weeklyGoalsManager.CacheInvalidated += ReloadUserCollectionsWithWeeklyGoals;
        }

        protected override void SetSupportedContent()
        {
            // GetCollectionsAsync is called here to produce the Task argument, so the global
            // collection fetch has already started before GetSwimLaneDetailAsync runs.
            AddContainerSupport(AddressRegistry.SwimLaneDetailAddress.RouteTab.RouteGlobalCollections,
                async (addr, _, ct) => await GetSwimLaneDetailAsync(
                    addr,
                    I18n.Get("SydenorGlobalCollectionsRoutesSectionSwimLaneTitle"),
                    GetCollectionsAsync(addr, routeCollectionManager.GetGlobalCollectionsAsync, ct),
                    SwimLanePresentationStyle.MediumSquare));

            AddContainerSupport(AddressRegistry.DetailAddress.Collection.RouteCollection.Page,
                async (addr, _, ct) => await CreateCollectionDetailContentContainer(addr, ct));

            // Later pages of the same detail address are served by LoadMoreAsync, using the
            // context the caller supplies.
            AddLoadMoreSupport(AddressRegistry.DetailAddress.Collection.RouteCollection.Page, async (addr, context, ct) => await LoadMoreAsync(addr, context, ct));

            // When preload is false no fetch is made and the swim lane is created with null
            // content.
            AddContainerSupport(AddressRegistry.DashboardAddress.RouteTab.UserRouteCollectionSwimlane,
                async (addr, preload, ct) => ContentContainerFactory.CreateSwimLane(addr, 
                    I18n.Get("MyCollectionsRoutesSectionSwimLaneTitle"), 
                    null, 
                    SwimLanePresentationStyle.MediumSquare, 
                    preload ? await GetCollectionsAsync(addr, routeCollectionManager.GetUserCollectionsAsync, ct) : null, 
                    preload));

            AddContainerSupport(AddressRegistry.DashboardAddress.HomeTab.UserRouteCollectionSwimlaneWithWeeklyGoals,
                async (addr, preload, ct) => ContentContainerFactory.CreateSwimLane(addr, 
                    I18n.Get("MyCollectionsRoutesSectionSwimLaneTitle"), 
                    null, 
                    SwimLanePresentationStyle.MediumSquare, 
                    preload ? await GetCollectionsWithWeeklyGoalsAsync(addr, ct) : null, 
                    preload));

            // Unlike the user collection lane, this lane passes addShowMore as true, so a
            // show-more tile follows the collection tiles.
            AddContainerSupport(AddressRegistry.DashboardAddress.RouteTab.GlobalRouteCollectionSwimlane,
                async (addr, preload, ct) => ContentContainerFactory.CreateSwimLane(addr, 
                    I18n.Get("SydenorGlobalCollectionsRoutesSectionSwimLaneTitle"), 
                    null, 
                    SwimLanePresentationStyle.MediumSquare, 
                    preload ? await GetCollectionsAsync(addr, routeCollectionManager.GetGlobalCollectionsAsync, ct, true) : null,
                    preload));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Checks the slug only; for example "local_x" gives false and any other slug gives true,
        /// and the result is passed to the detail container.
        /// </summary>
        private bool CanLoadMore(IAddressable addr)
        {
            var collection = addr.GetParameter("collection-slug");
            if (collection.StartsWith(LocalCollectionPrefix))
            {
                return false;
            }
            return true;
        }

        private async Task<IReadOnlyList<IContentContainer>> LoadMoreAsync(IAddressable address, ILoadMoreContext loadMore, CancellationToken ct = default)
        {
            string slug = address.GetParameter("collection-slug");
            // Only a RangeLoadMoreContext supplies Offset and Limit; a local slug is rejected too,
            // matching CanLoadMore so such pages never ask for more.
            if (!(loadMore is RangeLoadMoreContext context) || slug.StartsWith(LocalCollectionPrefix))
            {
                throw new ArgumentException($"The load more context is not supported: {loadMore}!");
            }

            // The sort settings are read from the same address as the first page, so later pages
            // follow the same order.
            var (sortKey, sortOrder) = address.GetSortSettings();
            var collection = await routeCollectionManager.GetNextCollectionDetailAsync(slug, context.Offset, context.Limit, sortKey, sortOrder, ct);
            // Routes of the next slice are converted without the video manager, even for
            // downloaded collections.
            return collection.Routes.ToContainerData(address);
        }

        private async Task<CollectionDetailContainer> CreateCollectionDetailContentContainer(IAddressable address, CancellationToken ct = default)
        {
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.Collection.RouteCollection.Page))
            {
                throw new ArgumentException($"The container factory method does not support given address: {address}!");
            }
            var detail = await GetCollectionContentAsync(address, ct);
            // Downloaded collections use the overload that also takes the route video manager; all
            // other types convert routes from the address alone.
            var containers = detail.RouteCollection.CollectionType == RouteCollectionType.Downloaded
                ? detail.Routes.ToContainerData(address, routeVideoManager)
                : detail.Routes.ToContainerData(address);

            // A name fixed by the collection type wins; when the utility returns null, the
            // collection's own Name is used.
            string name = RouteCollectionUtils.GetCollectionName(detail.RouteCollection.CollectionType) ?? detail.RouteCollection.Name;

            // For challenge collections the user's challenge workouts are appended after the route
            // containers, so they appear at the end of the list.
            if (detail.RouteCollection.CollectionType == RouteCollectionType.Challenge)
            {
                var (sortKey, sortOrder) = address.GetSortSettings();

                IEnumerable<WorkoutOverview> workouts = await workoutManager.GetUserChallengeWorkouts(ct);
                containers.AddRange(workouts.ToContainerData(address));
            }

            // The default route sort options are offered whatever collection type is shown.
            var options = SortSettingsOptions.DefaultRouteSortSettings;

            // A missing thumbnail set or large thumbnail yields a null image string through the
            // null-conditional chain instead of an exception.
            var data = new CollectionMetaData(name, detail.RouteCollection.Description, new BackgroundImageViewModel(
                    detail.RouteCollection.Thumbnails?.Large?.ToString(),
                    BackgroundImageViewModel.BackgroundType.Dynamic),
                detail.RouteCollection.Slug, detail.RouteCollection.IsEditable, options, "", false, SwimLanePresentationStyle.Medium);

            return new CollectionDetailContainer(address, containers, data, true, CanLoadMore(address));
        }

        /// <summary>
        /// Maps each collection to one tile in input order; an empty input gives an empty list,
        /// plus the show-more tile if requested.
        /// </summary>
        private static List<IContentContainer> CollectionToContainerData(IAddressable address, IEnumerable<global::Sydenor.Backend.Route.RouteCollection.Model.RouteCollection> routeCollection, bool addShowMore = false)
        {            
            var containers = routeCollection
                .Select(cl => new RouteCollectionTileContainer(address, new RouteCollectionTileViewModel(cl))).ToList<IContentContainer>();

            if (addShowMore)
            { 
                // The show-more tile is added last, after every collection tile, with the value 10
                // as passed here.
                containers.AddShowMore(address, null, null, 10);
            }

            return containers;
        }

        /// <summary>
        /// The fetch delegate lets the same conversion serve both user and global collections; the
        /// token is handed straight to it.
        /// </summary>
        private async Task<List<IContentContainer>> GetCollectionsAsync(IAddressable address,
            Func<CancellationToken, Task<IReadOnlyList<global::Sydenor.Backend.Route.RouteCollection.Model.RouteCollection>>> fetchFunc,
            CancellationToken ct = default(CancellationToken), bool addShowMore = false)
        {
            return CollectionToContainerData(address, await fetchFunc.Invoke(ct), addShowMore);
        }

        private async Task<List<IContentContainer>> GetCollectionsWithWeeklyGoalsAsync(IAddressable address,
          CancellationToken ct = default(CancellationToken))
        {
            var userCollections = await routeCollectionManager.GetUserCollectionsAsync(ct);
            var collections = CollectionToContainerData(address, userCollections, true);
            // The weekly goals fetch takes no cancellation token, so only the collection fetch
            // above can be cancelled.
            var (goals, reward) = await weeklyGoalsManager.GetWeeklyGoals();
            // Inserting at index 0 puts the weekly goals tile first; with user collections A and B
            // the list becomes goals, A, B, show more.
            collections.Insert(0, new WeeklyGoalsTileContainer(address, new WeeklyGoalsViewModel(goals, reward, reward.IsClaimable)));

            return collections;
        }

        private async Task<RouteCollectionDetail> GetCollectionContentAsync(IAddressable address, CancellationToken ct = default)
        {
            // Same screen check as the detail container factory, so this fetch also fails on
            // foreign addresses when called on its own.
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.Collection.RouteCollection.Page))
            {
                throw new ArgumentException($"The data fetch method does not support given address: {address}!");
            }

            string slug = address.GetParameter("collection-slug");
            var (sortKey, sortOrder) = address.GetSortSettings();
            var detail = await routeCollectionManager.GetCollectionDetailAsync(slug, sortKey, sortOrder, ct);

            return detail;
        }

        #endregion 

        /// <summary>
        /// Refreshes the user collections container and also the home tab lane, because that lane
        /// lists the user's collections too.
        /// </summary>
        void Caliburn.Micro.IHandle<RouteCollectionsRefreshMessage>.Handle(RouteCollectionsRefreshMessage message)
        {
            PublishContainerUpdateMessage(new ContentContainerAddress("RouteUserCollections"));
            ReloadUserCollectionsWithWeeklyGoals();
        }

        void Caliburn.Micro.IHandle<RouteCollectionRefreshMessage>.Handle(RouteCollectionRefreshMessage message)
        {
            // A null message makes the whole expression null, which the coalescing turns into
            // true, so null messages and empty slugs are ignored.
            if (message?.Slug.IsNullOrEmpty() ?? true)
            {
                return;
            }
            // Only the detail screen for this slug is updated, with the route collection type.
            PublishContainerUpdateMessage(new CollectionDetailScreenAddress(message.Slug, CollectionType.Route));

        }

        public void Handle(WeeklyGoalClaimedMessage message)
        {
            // A claimed goal changes the weekly goals tile and its claimable flag, so the home tab
            // lane holding it is rebuilt.
            ReloadUserCollectionsWithWeeklyGoals();
        }

        /// <summary>
        /// Shared by the CacheInvalidated event, the collections refresh message and the goal
        /// claimed message.
        /// </summary>
        private void ReloadUserCollectionsWithWeeklyGoals()
        {
            PublishContainerUpdateMessage(AddressRegistry.DashboardAddress.HomeTab.UserRouteCollectionSwimlaneWithWeeklyGoals);
        }

        protected override void DoDisposeUnmanaged()
        {
            base.DoDisposeUnmanaged();
            // Detaching the handler stops the weekly goal manager from calling into a disposed
            // provider.
            weeklyGoalsManager.CacheInvalidated -= ReloadUserCollectionsWithWeeklyGoals;
        }
    }
}
