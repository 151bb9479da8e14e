/*
 * Loads the content of a collection detail screen and passes it to the screen on the same game
 * object. It owns a CompositeContainerDataLoader and a TileGridDataSource. InitLoader stores the
 * address, shows the loading state and starts the loader. The loader's OnLoaded event runs
 * Populate, which replaces the grid data and hands the container to the screen, and OnError
 * switches the screen to its error overlay. Further pages come through RequestLoadMore. Retry, or
 * a ContainerUpdatedMessage for the shown address, reloads from the stored address.
 */
using System;
using System.Linq;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Content.SwimLane;
using Sydenor.UI.Common.Views.GridView;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Common.Content.ContainerViews.Collections
{
    public class BaseCollectionDetailController :
        ViewController,
        Caliburn.Micro.IHandle<ContainerUpdatedMessage>
    {
        /// <summary>
        /// Holds the last container accepted by Populate. It stays null until the first load
        /// succeeds, and each later load replaces it rather than merging into it.
        /// </summary>
        protected RecommendableCompositeContainer data;
        protected BaseCollectionDetailScreen screen { get; private set; }

        public TileGridDataSource GridDataSource { get; private set; }
        protected CompositeContainerDataLoader loader { get; private set; }

        /// <summary>
        /// Set by InitLoader. Retry and the update handler reload from it, and the handler ignores
        /// messages while it is still null.
        /// </summary>
        protected IAddressable screenAddress { get; set; }

        public int DataCount => data.Containers.Count;

        protected override void Awake()
        {
            base.Awake();

            // The screen adds this controller from its own Awake, so the screen component already
            // exists here. The loader events are hooked before InitLoader can start a load.
            screen = GetComponent<BaseCollectionDetailScreen>();
            GridDataSource = new TileGridDataSource();
            loader = AddComponent<CompositeContainerDataLoader>();

            loader.OnLoaded += Populate;
            loader.OnError += screen.OnLoadingError;
        }

        protected virtual void Populate(ICompositeContentContainer container, bool loadedMore)
        {
            // A container of any other type is logged and dropped, so the previous data and grid
            // stay as they were.
            if (!(container is RecommendableCompositeContainer rdata))
            {
                log.Error("Container loaded for {Type} has wrong type {ContainerType}! It should be {CorrectType}.", GetType(), container.GetType(), typeof(RecommendableCompositeContainer));
                return;
            }

            data = rdata;
            // Only ITileContainer entries reach the grid, and the whole list is replaced because
            // each load carries every container loaded so far.
            GridDataSource.Data = data.Containers.OfType<ITileContainer>().ToList();
            screen.Populate(rdata, loadedMore);
        }

        public void InitLoader(IAddressable address)
        {
            screenAddress = address;
            screen.ShowLoading();
            loader.Init(address);
        }

        public virtual void RequestLoadMore(int offset, int count)
        {
            // The offset and count come from the grid's RequestMore event. Nothing is requested
            // once the container reports it has no more pages.
            if (!data.CanLoadMore)
                return;
            loader.LoadMore(new RangeLoadMoreContext(offset, count));
        }

        public void Retry()
        {
            screen.ShowLoading();
            loader.LazyReload(screenAddress);
        }

        void Caliburn.Micro.IHandle<ContainerUpdatedMessage>.Handle(ContainerUpdatedMessage message)
        {
            if (screenAddress == null)
                return;

            // Compares the addresses with CommonExcludedParametersComparer, so only updates for
            // this screen's content start a reload.
            if (!ContentContainerAddress.CommonExcludedParametersComparer.Equals(message.Address, screen.Address))
                return;

            if (log.IsDebugEnabled && AppConfig.DebugLog.DebugContentProviders)
                log.Debug("Updating {what} of address {addr}.", GetType().Name, screenAddress);

            screen.ShowLoading();
            // Unlike Retry, this reload passes the address with WithCacheOmit(true).
            loader.LazyReload(screenAddress.WithCacheOmit(true));
        }
    }
}
