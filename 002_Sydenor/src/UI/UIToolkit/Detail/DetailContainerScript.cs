/*
 * Base class for detail-page parts that each show one content container fetched from the content
 * provider by address. A subclass registers a set callback per container type with
 * RegisterContainerLoaded. InitContainer then applies the given container at once, or, for an
 * empty composite container, waits until the part comes near view and loads it through
 * ReloadContainerAsync. Each load calls the provider on a background thread, returns to the main
 * thread and passes the result to the callback keyed by the container's runtime type. A matching
 * ContainerUpdatedMessage triggers a reload.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public abstract class DetailContainerScript : UitkTemplateScript, Caliburn.Micro.IHandle<ContainerUpdatedMessage>
    {
        private readonly IContentProvider contentProvider;
        /// <summary>
        /// Kept after the first container so that Reload and update messages can fetch again by the
        /// same address.
        /// </summary>
        protected IAddressable containerAddress;

        protected DetailContainerScript(VisualElement root) : base(root)
        {
            contentProvider = Caliburn.Micro.IoC.Get<IContentProvider>();
        }

        public virtual int DefaultFocusPriority => 0;

        public IAddressable Address => containerAddress;
        private IContentContainer container;
        private CancellationTokenSource cts;

        private bool deferredLoad;
        private IVisualElementScheduledItem deferredLoadCheck;

        private bool alreadyLoaded;

        /// <summary>
        /// Keyed by the exact container type. SetLoadedContainer looks up GetType(), so a derived
        /// type or a different generic argument finds no callback.
        /// </summary>
        private readonly Dictionary<Type, Action<IContentContainer>> containerReloaded = new();
        /// <summary>
        /// Subclasses fill this. TryBuildTooltip returns null for any key without a builder.
        /// </summary>
        protected readonly Dictionary<string, Func<string, VisualElement, VisualElement>> tooltipBuilders = new();

        public VisualElement TryBuildTooltip(string key, VisualElement target)
        {
            if (tooltipBuilders.TryGetValue(key, out var builder))
                return builder(key, target);

            return null;
        }

        public void Reload()
        {
            if (containerAddress == null)
            {
                Log.Error(
                    "Cannot reload container in script of type {Type} because it has no address set", GetType().Name);
                return;
            }

            ReloadContainerAsync().AsyncCall();
        }

        public void InitContainer(IContentContainer contentContainer)
        {
            container = contentContainer;
            containerAddress = contentContainer.Address;

            // An empty composite container is only remembered here; the poll started in OnAttach
            // loads it later.
            if (container is ICompositeContentContainer { IsEmpty: true })
            {
                deferredLoad = true;
                return;
            }

            SetLoadedContainer(container);
        }

        private void SetLoadedContainer(IContentContainer contentContainer)
        {
            // Marked as loaded before the callback lookup, so later failed reloads are only warned
            // about, even if no callback ran.
            alreadyLoaded = true;
            container = contentContainer;
            containerAddress = contentContainer?.Address;

            if (!containerReloaded.TryGetValue(contentContainer.GetType(), out var setAction))
            {
                Log.Error(
                    "Container script of type {Type} does not have registered reload callback, cannot set reloaded container of address {Address}",
                    GetType().Name, containerAddress);
                return;
            }

            setAction(container);
            
            ParentScreen?.ReScan();
        }
        
        /// <summary>
        /// Called on the main thread when the first load fails or yields null; by default it does
        /// nothing.
        /// </summary>
        protected virtual void SetLoadingError()
        {
        }

        private async Task ReloadContainerAsync()
        {
            // Cancels any reload still running, so only the newest result reaches the UI.
            cts?.Cancel();
            cts = new CancellationTokenSource();
            var ct = cts.Token;
            await Awaitable.BackgroundThreadAsync();
            IContentContainer result = null;
            try
            {
                result = await contentProvider.GetContentContainerAsync(containerAddress,
                    ct: ct);
                // A null container is handled like any other load failure.
                if (result == null)
                    throw new Exception("Content provider returned null container");
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception e)
            {
                // After a successful load, a failed reload keeps the old content. Before one, the
                // error falls through with a null result and SetLoadingError runs.
                if (alreadyLoaded)
                {
                    Log.Warn(e, "Error reloading container of address {Address}, still showing old state",
                        containerAddress);
                    return;
                }

                Log.Error(e, "Error loading container of address {Address}", containerAddress);
            }

            await Awaitable.MainThreadAsync();
            // Drops the result if the element has left its panel or a newer reload cancelled this
            // one during the fetch.
            if (Root?.panel == null || ct.IsCancellationRequested)
                return;

            if (result == null)
                SetLoadingError();
            else
                SetLoadedContainer(result);
        }

        protected void RegisterContainerLoaded<TContainer>(Action<TContainer> setAction)
            where TContainer : IContentContainer
        {
            containerReloaded[typeof(TContainer)] = c =>
            {
                TContainer typedContainer;
                if (c is TContainer)
                {
                    typedContainer = (TContainer)c;
                }
                else
                {
                    Log.Error(
                        "Reloaded container of address {Address} is of type {ActualType} instead of {WantedType}",
                        containerAddress, c.GetType().FullName, typeof(TContainer).FullName);
                    return;
                }

                setAction?.Invoke(typedContainer);
            };
        }

        protected override void OnAttach(AttachToPanelEvent a)
        {
            base.OnAttach(a);
            // Polls every 100 ms. Once deferredLoad is cleared the check returns at once. The one
            // poll is kept across detach and attach, so a reattach does not add another.
            deferredLoadCheck ??= Root.schedule.Execute(CheckVisibilityForDeferredLoad).Every(100);
        }

        private void CheckVisibilityForDeferredLoad()
        {
            if (!deferredLoad)
                return;

            var screenBounds = ParentScreen.RootVisualElement.worldBound;
            var bounds = Root.worldBound;

            // Bounds this small mean layout has not settled yet, so the check waits for a later
            // poll.
            if (screenBounds.width <= 100 || screenBounds.height <= 100 || bounds.width < 1 || bounds.height < 1)
                return;

            const float padding = 250;

            // Loads once the element's top is within 250 below the screen's bottom. With a screen
            // yMax of 1000, an element at yMin 1200 loads, while one at 1300 waits.
            if (bounds.yMin > screenBounds.yMax + padding)
                return;

            // Cleared before the load starts, so later polls return at once and the load runs only
            // once.
            deferredLoad = false;
            ReloadContainerAsync().AsyncCall();
        }

        public virtual void NestedNavigation(
            UitkNavigation navigation,
            UitkNavigation.NavInstruction up = default,
            UitkNavigation.NavInstruction down = default,
            UitkNavigation.NavInstruction left = default,
            UitkNavigation.NavInstruction right = default)
        {
            // Every focusable descendant gets the same four instructions, each passed through
            // Prepend(Root).
            foreach (var element in Root.Query().Where(x => x.focusable).ToList())
            {
                element.Navigation(navigation)
                    .Left(left.Prepend(Root))
                    .Right(right.Prepend(Root))
                    .Up(up.Prepend(Root))
                    .Down(down.Prepend(Root));
            }
        }

        void Caliburn.Micro.IHandle<ContainerUpdatedMessage>.Handle(ContainerUpdatedMessage message)
        {
            // Messages for unrelated addresses are ignored; any other message triggers a full
            // reload of this container.
            if (!message.Address.IsSubAddressOf(containerAddress))
                return;
            
            if (Log.IsDebugEnabled && AppConfig.DebugLog.DebugContentProviders)
                Log.Debug("Updating {what} of address {addr}.", GetType().Name, containerAddress);

            // WithCacheOmit(true) is applied to the stored address before Reload fetches by it.
            containerAddress.WithCacheOmit(true);
            Reload();
        }
    }
}
