/*
 * Loads the children of a composite container through a CompositeContainerDataLoader component and
 * exposes those of type TDataContainer to subclasses. Initialize creates the loader and subscribes
 * to its success and error events. Init then sets the container and initializes the loader with
 * it. Reload, LoadMore and a matching ContainerUpdatedMessage all go through the loader. On
 * success the view resets its container (unless more items were loaded), rebuilds
 * CurrentDataContainers, calls Populate and reports the new state. On failure it shows the error
 * view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.ContentProvider.Messages;
using PeldaRia.UI;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Workout.Common;
using UnityEngine;
using UnityEngine.UI;
using UIButton = PeldaRia.UI.UIButton;

namespace Sydenor.UI.Common.Content.ContainerViews
{
    public abstract class CompositeDataContainerView<TContainer, TDataContainer> : DataContainerView<TContainer>, IHandle<ContainerUpdatedMessage>
        where TContainer : ICompositeContentContainer
        where TDataContainer : IContentContainer
    {
        /// <summary>
        /// Created in Initialize, so Init, Reload and LoadMore need Initialize to have run first.
        /// Its OnLoaded and OnError events drive DataLoadSuccess and DataLoadFail.
        /// </summary>
        private CompositeContainerDataLoader dataLoader;

        /// <summary>
        /// Rebuilt from the loaded container's Containers list on each successful load, keeping
        /// only children of type TDataContainer.
        /// </summary>
        protected IReadOnlyList<TDataContainer> CurrentDataContainers { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            dataLoader = AddComponent<CompositeContainerDataLoader>();
            dataLoader.OnLoaded += DataLoadSuccess;
            dataLoader.OnError += DataLoadFail;
        }

        public override DataLoadState State => dataLoader.State;
        /// <summary>
        /// A view that is still loading or in error is never empty; only a Ready load with zero
        /// child containers counts.
        /// </summary>
        public override bool EmptyContent => State == DataLoadState.Ready && ContentContainer.Containers.Count == 0;
        public bool CanLoadMore => ContentContainer?.CanLoadMore ?? false;

        /// <summary>
        /// Rejects null, and any container that is not a TContainer, with an exception. The loader
        /// is therefore only initialized with a container this view has also been Set to.
        /// </summary>
        public override void Init(IContentContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            if (container is TContainer newContainer)
            {
                Set(newContainer);
                dataLoader.Init(newContainer);
            }
            else
            {
                throw new ArgumentException($"Attempting to set container of type {container.GetType()} to {GetType()}."
                                            + $"Container must be of type {typeof(TContainer)}.");
            }
        }

        /// <summary>
        /// Reloads from the address of the container last set, so a container must have been set
        /// through Init first.
        /// </summary>
        public override void Reload()
        {
            dataLoader.LazyReload(ContentContainer.Address);
        }

        /// <summary>
        /// Does nothing when no container is set or the container reports it cannot load more.
        /// </summary>
        public virtual void LoadMore(ILoadMoreContext loadMoreContext)
        {
            if (CanLoadMore)
            {
                dataLoader.LoadMore(loadMoreContext);
            }
        }

        /// <summary>
        /// Called after new container data has been loaded.
        /// </summary>
        protected virtual void Populate(bool loadingMore)
        {
            NeedsLayoutChildren = true;
            NeedsNavigationUpdate?.Invoke();
        }

        /// <summary>
        /// A load-more result keeps the current container and only refreshes the children. Any
        /// other result replaces the current container. Either way container must not be null,
        /// since its Containers list is read below.
        /// </summary>
        private void DataLoadSuccess(ICompositeContentContainer container, bool loadedMore)
        {
            // If we loaded more container data, we already have container updated. Just repopulate the view with new data.
            if (!loadedMore)
            {
                // If this container does not own its own data, we are getting the new container via loading of its parents.
                // We need to update this container as well.
                if (container == null)
                {
                    throw new ArgumentNullException(nameof(container));
                }

                if (container is TContainer newContainer)
                {
                    Set(newContainer);
                }
                else
                {
                    throw new ArgumentException(
                        $"{GetType()} got updated with wrong container {container.GetType()}!");
                }
            }

            ShowErrorView(false);
            CurrentDataContainers = container.Containers.OfType<TDataContainer>().ToList();
            Populate(loadedMore);
            NeedsLayoutChildren = true;
            OnStateChanged(State);
        }

        private void DataLoadFail()
        {
            ShowErrorView(true);
            OnStateChanged(State);
        }

        void IHandle<ContainerUpdatedMessage>.Handle(ContainerUpdatedMessage message)
        {
            // Messages that arrive before a container is set are ignored. So are messages whose
            // address is not a sub-address of this container's address.
            if (ContentContainer == null || !message.Address.IsSubAddressOf(ContentContainer.Address))
            {
                return;
            }

            if (Debug)
            {
                log.Debug("Updating {what} of address {addr}.", GetType().Name, ContentContainer.Address);
            }

            // The address goes through WithCacheOmit before the lazy reload, so the update is
            // fetched past the cache.
            dataLoader.LazyReload(ContentContainer.Address.WithCacheOmit());
        }
    }
}
