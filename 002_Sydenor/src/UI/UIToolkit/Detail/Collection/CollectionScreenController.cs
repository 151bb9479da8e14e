/*
 * Drives a collection detail screen. It loads a CollectionDetailContainer for an address through
 * the content provider, keeps that container's tile containers, and pages in more tiles in batches
 * of 48. LoadContent and LoadMore share one CancellationTokenSource, so starting either one
 * cancels any load still running. A sort change rewrites the stored address and reloads from
 * scratch, and so does a ContainerUpdatedMessage for the loaded address. Awake must run before any
 * loading, because it sets the provider, workout manager and screen references.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Exceptions;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Sort;
using Sydenor.Backend.Workout;
using Sydenor.UI.Common.Command;
using PeldaRia.Utils.Threading;
using Sydenor.UI.UIToolkit.Search.Sort;
using Sydenor.UI.Common.ScreenSystem;
using System.Linq;

namespace Sydenor.UI.UIToolkit.Detail.Collection {
    public class CollectionScreenController : UitkScreenController, IHandle<ContainerUpdatedMessage> {

        private CollectionScreen screen;
        private IContentProvider contentProvider;
        private IWorkoutManager workoutManager;
        private CancellationTokenSource cts;

        public ContentContainerMetaData MetaData => container.MetaData;
        public CollectionMetaData CollectionMetaData => container.CollectionMetaData;
        /// <summary>
        /// Builds a new list on each read by projecting the current tile containers.
        /// </summary>
        public IReadOnlyList<BaseTileViewModel> TileModels => tileContainers.Select(x => x.ViewModel).ToList();

        protected override void Awake() {
            base.Awake();
            contentProvider = IoC.Get<IContentProvider>();
            workoutManager = IoC.Get<IWorkoutManager>();
            screen = baseScreen as CollectionScreen;
        }

        public void LoadContent() {
            cts?.Cancel();
            cts = new CancellationTokenSource();
            canLoadMore = false;
            // The screen's own address is used only on the first load; after that, addressToLoad
            // keeps whatever sort changes have written into it.
            if (addressToLoad == null) {
                addressToLoad = screen.Address;
            }
            LoadContainer(addressToLoad, cts.Token).AsyncCall(); //leave it here to find easily in logs
        }

        public void LoadMore() {
            // canLoadMore is false while a full load runs and after a short page, so paging is
            // blocked until LoadContainer sets it again.
            if (!canLoadMore) return;
            cts?.Cancel();
            cts = new CancellationTokenSource();
            LoadMore(addressToLoad, cts.Token).AsyncCall(); //leave it here to find easily in logs
        }

        private CollectionDetailContainer container;
        private readonly List<ITileContainer> tileContainers = new List<ITileContainer>();
        private bool canLoadMore;
        private IAddressable addressToLoad;
        private SortSettings? sortSettings;

        public void OpenSortPanel() {
            // sortSettings stays null until a loaded container reports sort options, so the panel
            // cannot open before that.
            if (!sortSettings.HasValue) return;
            var sortScreen = UitkScreensManager.Instance.InstantiateScreen<SortingScreen>();
            sortScreen.SetSort(sortSettings.Value);
            sortScreen.OnSortApply = SortUpdated;
            Screens.Push(sortScreen);
        }

        private void SortUpdated(SortSettings newSort) {
            // Applying the sort that is already current does nothing, which avoids a needless
            // reload.
            if (sortSettings.HasValue && sortSettings.Value.Equals(newSort)) return;
            sortSettings = newSort;
            screen.OnSortUpdated(sortSettings.Value);
            // The address is rebuilt from the new sort first, so the following LoadContent reloads
            // from offset zero with it.
            addressToLoad = newSort.UpdateAddress(addressToLoad);
            LoadContent();
        }

        public async Task ExternalSync() {
            await workoutManager.WorkoutCollectionsExternalSync(CollectionMetaData.ExternalProviderSlug);
        }

        public void RemoveTiles(List<BaseTileViewModel> tilesToRemove) {
            // View models are matched back to their tile containers. The command is dispatched
            // with screen.Address, and the local tile list is not changed here.
            var tilesToRemoveContainers = tileContainers.Where(tc => tilesToRemove.Contains(tc.ViewModel)).ToArray();
            UIController.Instance.AppCommandDispatcher.Dispatch(new RemoveFromCollectionCommand(
                screen.Address, tilesToRemoveContainers));
        }

        private async Task LoadContainer(IAddressable address, CancellationToken ct) {
            IContentContainer baseContainer;
            try {
                baseContainer = await contentProvider.GetContentContainerAsync(address, true, ct);
            } catch (FailedToLoadContentException e) {
                // A cancelled request arrives wrapped in FailedToLoadContentException and returns
                // silently; any other failure shows the error state.
                if (e.InnerException is OperationCanceledException) return;
                screen.ShowError();
                return;
            }

            // A result that arrives after cancellation or after the screen is destroyed is
            // dropped, so it cannot overwrite newer state.
            if (ct.IsCancellationRequested || IsDestroyed) return;
            if (baseContainer is not CollectionDetailContainer newContainer) {
                Log.Error("Container loaded for {Address} has wrong type {Type}, should be CollectionDetailContainer",
                    address, baseContainer.GetType());
                screen.ShowError();
                return;
            }

            container = newContainer;
            canLoadMore = container.CanLoadMore;
            // A full load replaces the tiles rather than appending, which discards every earlier
            // page.
            tileContainers.Clear();
            tileContainers.AddRange(container.Containers.OfType<ITileContainer>().ToList());
            if (container.CollectionMetaData.SortOptions != null) {
                sortSettings = new SortSettings(container.CollectionMetaData.SortOptions, address);
            }

            screen.OnLoaded();
        }

        private async Task LoadMore(IAddressable address, CancellationToken ct) {
            IReadOnlyList<IContentContainer> moreContainers;
            try {
                moreContainers =
                    await contentProvider.LoadMoreAsync(address, new RangeLoadMoreContext(tileContainers.Count, 48), ct);
            } catch (FailedToLoadContentException e) {
                if (e.InnerException is OperationCanceledException) return;
                Log.Error("Failed to load more content for address {Address}: {Error}", address, e);
                return;
            }

            if (ct.IsCancellationRequested || IsDestroyed) return;
            var newContainers = moreContainers.OfType<ITileContainer>().ToList();
            // A page shorter than 48 ends paging; for example, 30 returned tiles set canLoadMore
            // to false. Once false, it stays false until a full load resets it.
            canLoadMore = canLoadMore && newContainers.Count >= 48;
            if (newContainers.Count == 0) return;
            tileContainers.AddRange(newContainers);
            screen.OnLoadedMore(newContainers.Select(x => x.ViewModel).ToList());
        }

        void IHandle<ContainerUpdatedMessage>.Handle(ContainerUpdatedMessage message) {
            // The comparer ignores its excluded parameters, so an update for a variant of the
            // loaded address still counts as a match.
            if (!ContentContainerAddress.CommonExcludedParametersComparer.Equals(message.Address, addressToLoad))
                return;
            if (Log.IsDebugEnabled && AppConfig.DebugLog.DebugContentProviders)
                Log.Debug("Updating {What} of address {Addr}", GetType().Name, addressToLoad);

            addressToLoad.WithCacheOmit(true);
            // Reloading cancels any page request still in flight and rebuilds the tile list.
            LoadContent();
        }
    }
}
