/*
 * Controller for collection detail pages. It only accepts CollectionDetailContainer results, and
 * it adds sorting, edit mode, external sync and picking routes for a workout. Populate installs a
 * tile-click handler when the screen address carries a WorkoutSelectionId, then refreshes the grid
 * data, the tile style and the screen. A sort change rewrites the stored address and restarts the
 * loader. Finishing an edit collects the selected tiles from the data source and dispatches a
 * removal command. Load-more pages by token when the container has a recommendation id, otherwise
 * by offset range.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Content.Container;
using Sydenor.UI.Common.Command;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Content.SwimLane;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Workout.Command;
using Sydenor.Backend.Route.RouteCollection.Content.Container;
using Sydenor.Backend.Sort;
using Sydenor.Backend.Workout;

namespace Sydenor.UI.Common.Content.ContainerViews.Collections
{
    public class CollectionDetailController : BaseCollectionDetailController
    {
        private IWorkoutManager workoutManager;
        /// <summary>
        /// Both casts yield null if the screen or data are of another type. Data is null before the
        /// first load.
        /// </summary>
        CollectionDetailScreen Screen => screen as CollectionDetailScreen;

        CollectionDetailContainer Data => data as CollectionDetailContainer;

        public CollectionMetaData MetaData => Data.CollectionMetaData;

        /// <summary>
        /// A new SortSettings is built on every read, from the metadata's options and the current
        /// address.
        /// </summary>
        public SortSettings SortState => new SortSettings(MetaData.SortOptions, screenAddress);

        protected override void Awake()
        {
            base.Awake();
            workoutManager = IoC.Get<IWorkoutManager>();
        }

        protected override void Populate(ICompositeContentContainer container, bool loadedMore)
        {
            // A mismatched container is logged and ignored, leaving the earlier data in place.
            if (!(container is CollectionDetailContainer collection))
            {
                log.Error($"Container loaded for {GetType()} has wrong type {container.GetType()}, should be {typeof(CollectionDetailContainer)}");
                return;
            }

            data = collection;

            // tile selection callback
            if (screenAddress is CollectionDetailScreenAddress addr && addr.WorkoutSelectionId != null)
            {
                // In workout-selection mode, each tile the data source creates gets this click
                // handler. Route tiles select the route for the workout. Collection tiles open a
                // nested collection that carries the same workout id. Other tiles return false.
                GridDataSource.OnTileCreate = tileContainer => tileContainer.HandleTileClick = tileAddress =>
                {
                    if (tileContainer.RecentData is RouteTileContainer)
                        return OnSelectedForWorkout(tileAddress, addr.WorkoutSelectionId);
                    if (tileContainer.RecentData is RouteCollectionTileContainer)
                    {
                        var slug = tileAddress.GetParameter("collection-slug");
                        // The nested screen is always opened as a "Route" collection, whatever the
                        // tapped tile's own type.
                        var collectionType = "Route";
                        var workoutId = addr.WorkoutSelectionId;
                        var newAddress = new CollectionDetailScreenAddress(slug, collectionType, sortSettings: null,
                            workoutId);
                        ScreenSystem.Screens.Push(newAddress);
                        return true;
                    }

                    return false;
                };
            }
            

            GridDataSource.Data = collection.Containers.OfType<ITileContainer>().ToList();
            GridDataSource.TileStyle = collection.CollectionMetaData.TileStyle;
            Screen.Populate(collection, loadedMore);
        }

        public override void RequestLoadMore(int offset, int count)
        {
            // This pattern also stops requests before the first load, while data is still null.
            if (data is not { CanLoadMore: true })
                return;
            if (!string.IsNullOrEmpty(data.RecommendationId))
            {
                // When paging by recommendation token, only count is sent and the grid's offset is
                // ignored.
                loader.LoadMore(new TokenLoadMoreContext(data.RecommendationId, count));
                return;
            }

            loader.LoadMore(new RangeLoadMoreContext(offset, count));
        }

        public void ApplySortSettings(SortSettings sort)
        {
            // An unchanged sort does not reload.
            if (sort == SortState)
                return;
            // The address is updated first so that SortState, Retry and update reloads all use the
            // new sort.
            screenAddress = sort.UpdateAddress(screenAddress);
            Screen.TryUpdateSortingBar(sort);
            screen.ShowLoading();
            // Init starts a fresh load of the rewritten address, and the screen shows loading
            // until Populate or an error arrives.
            loader.Init(screenAddress);
        }

        public async Task ExternalSync()
        {
            // The sync is keyed by the collection's external provider slug. Awaiting it lets the
            // sync button's async action wait for completion.
            await workoutManager.WorkoutCollectionsExternalSync(Data.CollectionMetaData.ExternalProviderSlug);
        }

        public void StartEditing()
        {
            GridDataSource.StartEditing();
        }

        /// <summary>
        /// Notify data source that editing has ended,
        /// and send <see cref="RemoveFromCollectionCommand"/> to remove all selected <see cref="ITileContainer"/>s from the collection.
        /// Server action will then trigger <see cref="BaseCollectionDetailController"/> update.
        /// </summary>
        public void FinishEditing()
        {
            var selected = GridDataSource.FinishEditing();
            UIController.Instance.AppCommandDispatcher.Dispatch(new RemoveFromCollectionCommand(screenAddress, selected));
        }

        private static bool OnSelectedForWorkout(IAddressable addr, string workoutId)
        {
            // The method returns false when there is no address or no integer route-id, so the
            // click counts as unhandled.
            if (addr == null)
                return false;
            if (!addr.TryGetParameter("route-id", out int routeId))
                return false;

            UIController.Instance.AppCommandDispatcher.Dispatch(new SelectRouteForWorkoutCommand(workoutId, routeId));
            
            // Pop to workout detail screen if there is one
            SimpleContentScreen workoutDetailScreen = ScreenSystem.Screens.GetScreen<SimpleContentScreen>(s =>
                s.Address.ScreenType
                    is ScreenType.WorkoutDetailScreen
                    or ScreenType.PowerControlWorkoutDetailScreen
                    or ScreenType.SlopeControlWorkoutDetailScreen
            );

            if (workoutDetailScreen != null)
                ScreenSystem.Screens.PopTo(workoutDetailScreen);
            else
                ScreenSystem.Screens.Pop(ScreenSystem.Screens.TopScreen);

            return true;
        }
    }
}
