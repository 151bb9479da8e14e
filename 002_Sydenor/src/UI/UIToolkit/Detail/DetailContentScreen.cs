/*
 * Shows a detail screen built from a composite content container fetched for an address.
 * SetAddress or Reload cancel any earlier load, start LoadDataAsync on a background thread, and
 * return to the main thread to show either the error view or the content via Set. Set either
 * refreshes the existing container views in place or rebuilds them all, and contentContainers
 * holds each model with its view so that tooltips and navigation can reach them later. Exactly one
 * of the loading, error and content panels is shown at a time, and SetUpNavigation builds its
 * focus links according to which one is displayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Exceptions;
using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Settings;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Dashboard;
using Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Scrollers;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.ScreenSystem;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class DetailContentScreen : UitkScreen, IAddressableScreen, IScaling<DashboardScaling>, IHandle<ContainerUpdatedMessage>
    {
        /// <summary>
        /// Placeholder analytics name until SetAddress replaces it with the path from the screen
        /// analytics data.
        /// </summary>
        private string analyticName = $"{nameof(DetailContentScreen)}-empty";
        private IViewAnalyticDataFactory viewAnalyticDataFactory = null!;

        /// <summary>
        /// Belongs to the most recent load. It is cancelled and replaced on each new load and on
        /// Close, so results from an older load are dropped.
        /// </summary>
        private CancellationTokenSource? loadCts;

        /// <summary>
        /// Kept in the same order as the composite's child containers. Script stays null when
        /// building that child's view threw, so indices still match the model list.
        /// </summary>
        private readonly List<(IContentContainer Container, DetailContainerScript? Script)> contentContainers = new();

        private Common.Elements.Dashboard.ContentMenu contentMenu = null!;
        private Common.Elements.Dashboard.Status.StatusBar statusBar = null!;

        private VisualElement content = null!;
        private VisualElement error = null!;
        private Button tryAgainButton = null!;
        private VisualElement loading = null!;

        private RemoteImage backgroundImage = null!;

        public override string AnalyticName => analyticName;

        protected override bool ApplySafeLeftOffset => true;

        public IScreenAddress Address { get; private set; } = null!;

        protected override void Awake()
        {
            base.Awake();
            viewAnalyticDataFactory = IoC.Get<IViewAnalyticDataFactory>();
        }

        public override void Close()
        {
            // Cancels a pending load so it does not update the screen after it closes.
            loadCts?.Cancel();
            base.Close();
        }

        public override void OnEscape()
        {
            Close();
        }

        public void SetAddress(IScreenAddress address)
        {
            Address = address;

            name = nameof(DetailContentScreen);
            ScreenAnalytics = viewAnalyticDataFactory.ScreenAnalyticsData(address);
            analyticName = ScreenAnalytics.AnalyticPath;

            // Cancels any load started for a previous address before the new one begins.
            loadCts?.Cancel();
            loadCts = new CancellationTokenSource();
            ShowLoading();
            // Runs without being awaited. Errors are handled inside LoadDataAsync or passed to
            // AsyncCall.
            LoadDataAsync(address, loadCts.Token)
                .AsyncCall(
                    onException: null,
                    onFinally: null,
                    caller: nameof(SetAddress));
        }

        private async Task LoadDataAsync(IAddressable address, CancellationToken ct = default)
        {
            // The content fetch runs off the Unity main thread. UI changes happen only after
            // MainThreadAsync below.
            await Awaitable.BackgroundThreadAsync();

            IContentContainer? container;
            try
            {
                container = await IoC.Get<IContentProvider>().GetContentContainerAsync(address, false, ct);
            }
            catch (ContentProviderException e)
            {
                // A provider failure becomes a null container, which ends in the error view with a
                // retry button.
                Log.Error(e, "Failed to load content for detail screen {Address}", Address);
                container = null;
            }
            catch (OperationCanceledException)
            {
                // A cancelled load returns without touching the UI, because a newer load or Close
                // now owns the screen.
                return;
            }

            await Awaitable.MainThreadAsync();

            // Skips the UI update when the root is no longer attached to a panel or this load was
            // superseded while it waited.
            if (root.panel is null || ct.IsCancellationRequested)
                return;

            if (container is null)
                ShowError();
            else
                Set(container);
        }

        /// <summary>
        /// With reloadInBackground true, the current panel stays visible until new data arrives.
        /// Used for update messages. The retry button passes false and shows the loading view.
        /// </summary>
        private void Reload(bool reloadInBackground)
        {
            if (Address is null)
                return;

            loadCts?.Cancel();
            loadCts = new CancellationTokenSource();
            if (!reloadInBackground)
                ShowLoading();
            LoadDataAsync(Address, loadCts.Token)
                .AsyncCall(
                    onException: null,
                    onFinally: null,
                    caller: nameof(Reload));
        }

        public void Set(IContentContainer container)
        {
            // Only composite containers are supported. Any other type is logged and shows the
            // error view.
            if (container is not ICompositeContentContainer compContainer)
            {
                Log.Error("DetailContentScreen can handle only composite content containers! Container: {container}, Address: {Addr}",
                    container.GetType().Name, container.Address);
                ShowError();
                return;
            }

            SetBackground(compContainer);
            // If the child addresses are unchanged, the existing views are reused and the content
            // panel is shown only if it is hidden.
            if (TryUpdateCurrentContainers(compContainer.Containers))
            {
                if (!content.GetDisplay())
                    ShowContent();
                return;
            }

            // Clear everything and create it again

            content.Clear();
            contentContainers.Clear();
            // Each child starts with a null script and gets one only if CreateFromContainer
            // succeeds below.
            contentContainers.AddRange(compContainer.Containers.Select(x => (x, (DetailContainerScript?)null)));
            for (var i = 0; i < contentContainers.Count; i++)
            {
                var containerModel = contentContainers[i].Item1;
                try
                {
                    var detailScript = UitkContainerViews.CreateFromContainer(containerModel);
                    contentContainers[i] = (containerModel, detailScript);
                    content.Add(detailScript.Root);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Log.Error(e, "DetailContentScreen can't create view for {Type} ({e})", containerModel.GetType().FullName, e);
                }
            }

            ShowContent();
        }

        private bool TryUpdateCurrentContainers(IReadOnlyList<IContentContainer> updatedContainers)
        {
            // Compares the current and new child address lists in order, using a comparer that
            // ignores the common excluded parameters. Any change in count, order or address means
            // a full rebuild.
            if (
                !contentContainers.Select(x => x.Item1.Address) // Current container addresses
                    .SequenceEqual(updatedContainers.Select(x => x.Address),
                        ContentContainerAddress.CommonExcludedParametersComparer)) // We received new addresses, so compare...
                return false;
            for (var i = 0; i < contentContainers.Count; i++)
            {
                // Indexing updatedContainers is in range because SequenceEqual above proved both
                // lists have the same length.
                var containerModel = updatedContainers[i];
                try
                {
                    if (contentContainers[i].Item2 is not null)
                    {
                        contentContainers[i].Item2!.InitContainer(containerModel);
                        // Stores the new model with the same view, so later updates compare
                        // against the latest addresses.
                        contentContainers[i] = (containerModel, contentContainers[i].Item2);
                    }
                    else
                    {
                        var detailScript = UitkContainerViews.CreateFromContainer(containerModel);
                        contentContainers[i] = (containerModel, detailScript);
                        // The visual index is the number of built views before slot i. With
                        // scripts [A, null, C] and slot 1 now built, Take(1) counts 1, so the new
                        // view goes between A and C.
                        var index = contentContainers.Take(i).Count(x => x.Item2 is not null);
                        content.Insert(index, detailScript.Root);
                    }
                }
                catch (Exception e)
                {
                    // A child that fails here keeps its previous entry, and the loop moves on to
                    // the remaining children.
                    Log.Error(e, "DetailContentScreen can't update/create view for {Type} ({e})", containerModel.GetType().FullName, e);
                }
            }

            return true;
        }

        private void SetBackground(ICompositeContentContainer container)
        {
            // A missing metadata, background or empty path hides the background image.
            if (string.IsNullOrEmpty(container.MetaData?.Background?.ResourcePath))
            {
                // We clear the background image.
                backgroundImage.Url = null;
                backgroundImage.SetDisplay(false);
                return;
            }

            // Clears any previous URL before the new background source is chosen.
            backgroundImage.Url = null;
            backgroundImage.SetDisplay(true);

            // Dynamic backgrounds are fetched from ResourcePath as a remote URL with the
            // configured blur. Any other type is loaded as a Texture2D from Unity Resources.
            if (container.MetaData.Background.Type == BackgroundImageViewModel.BackgroundType.Dynamic)
            {
                backgroundImage.Blurred = container.MetaData.Background.Blurred;
                backgroundImage.Url = container.MetaData.Background.ResourcePath;
            }
            else
            {
                if (Resources.Load<Texture2D>(container.MetaData.Background.ResourcePath) != null)
                    backgroundImage.style.backgroundImage = Resources.Load<Texture2D>(container.MetaData.Background.ResourcePath);
                else
                {
                    // A local texture that is missing hides the image and logs a warning instead
                    // of failing.
                    backgroundImage.SetDisplay(false);
                    Log.Warn("DetailContentScreen can't find local background image at {Path}", container.MetaData.Background.ResourcePath);
                }
            }
        }

        protected override void LoadViews()
        {
            base.LoadViews();
            // Each required element is looked up once here, and the later Show and navigation
            // methods use these references.
            contentMenu = new Common.Elements.Dashboard.ContentMenu(root.AssertQ("ContentMenu"), Close);
            statusBar = new Common.Elements.Dashboard.Status.StatusBar(root.AssertQ("StatusBar"));
            content = root.AssertQ(null, "dynamic-content");
            error = root.AssertQ(null, "dynamic-error-view");
            tryAgainButton = error.AssertQ<Button>();
            loading = root.AssertQ(null, "dynamic-loading");
            backgroundImage = root.AssertQ<RemoteImage>("RemoteImage");
            _ = new BackToBeginningButton(root.AssertQ<Button>("BackToTop"), root.AssertQ<ScrollView>("ContentScrollView"));
            // The retry button reloads the stored Address in the foreground.
            tryAgainButton.Clicked(() => Reload(false));

            // The screen starts in the loading state until SetAddress delivers data.
            ShowLoading();
        }

        private void ShowError()
        {
            // Error state hides content, loading and background, and shows only the retry view.
            content.SetDisplay(false);
            error.SetDisplay();
            loading.SetDisplay(false);
            backgroundImage.SetDisplay(false);
            ReScan();
        }

        private void ShowLoading()
        {
            // Loading state shows only the loading indicator.
            content.SetDisplay(false);
            error.SetDisplay(false);
            loading.SetDisplay();
            backgroundImage.SetDisplay(false);
            ReScan();
        }

        private void ShowContent()
        {
            content.SetDisplay();
            error.SetDisplay(false);
            loading.SetDisplay(false);
            backgroundImage.SetDisplay();
            ReScan();
            // Focuses the default navigation target 10 ms later, after the freshly shown content
            // has been scheduled.
            content.schedule.Execute(navigation.FocusDefault).ExecuteLater(10L);
        }

        protected override VisualElement? GetTooltipContent(string key, VisualElement target)
        {
            // Asks each built container view in order. The first non-null tooltip wins, and null
            // scripts are skipped.
            foreach (var (_, script) in contentContainers)
            {
                var result = script?.TryBuildTooltip(key, target);
                if (result is not null)
                    return result;
            }

            return base.GetTooltipContent(key, target);
        }

        protected override void SetUpNavigation(UitkNavigation navigation)
        {
            // While loading, only the status bar and content menu can take focus.
            if (loading.GetDisplay())
            {
                statusBar.NestedNavigation(navigation,
                    down: contentMenu.Root);

                contentMenu.NestedNavigation(navigation,
                    right: statusBar);

                navigation.Default = contentMenu;
            }
            else if (error.GetDisplay())
            {
                statusBar.NestedNavigation(navigation,
                    down: contentMenu.Root,
                    right: tryAgainButton);

                contentMenu.NestedNavigation(navigation,
                    right: UitkNavigationExtensions.OneOf(new UitkNavigation.NavTarget[] { statusBar, tryAgainButton }));

                tryAgainButton.Navigation(navigation)
                    .Up(statusBar.Root)
                    .Left(contentMenu.Root);

                navigation.Default = tryAgainButton;
            }
            else
            {
                // Only views that were built take part. Failed children are left out so that
                // navigation never points at a missing element.
                var containers = contentContainers.Where(x => x.Script is not null)
                    .Select(x => x.Script!)
                    .ToList();

                for (var i = 0; i < containers.Count; i++)
                {
                    var container = containers[i];
                    if (container is null) continue;

                    // Up targets are the earlier views nearest first, then the status bar. For
                    // views [A, B, C], B gets up [A, statusBar] and down [C].
                    var upElements = containers
                        .Take(i)
                        .Reverse()
                        .Append<UitkTemplateScript>(statusBar)
                        .Select(x => new UitkNavigation.NavTarget(x.Root)).ToArray();
                    var downElements = containers.Skip(i + 1)
                        .Select(x => new UitkNavigation.NavTarget(x.Root)).ToArray();

                    container.NestedNavigation(navigation,
                        new UitkNavigation.NavInstruction(upElements),
                        new UitkNavigation.NavInstruction(downElements),
                        new UitkNavigation.NavInstruction(contentMenu.Root)
                    );
                }

                statusBar.NestedNavigation(navigation,
                    down: contentMenu.Root,
                    right: content);

                contentMenu.NestedNavigation(navigation,
                    right: UitkNavigationExtensions.OneOf(new UitkNavigation.NavTarget[] { statusBar, content }));

                navigation.Default = contentMenu.Root;
            }
        }

        void IHandle<ContainerUpdatedMessage>.Handle(ContainerUpdatedMessage message)
        {
            // Ignores updates for other addresses. The same comparer as TryUpdateCurrentContainers
            // decides whether they match.
            if (!ContentContainerAddress.CommonExcludedParametersComparer.Equals(message.Address, Address))
                return;

            if (Log.IsDebugEnabled && AppConfig.DebugLog.DebugContentProviders)
                Log.Debug("Updating {What} of address {Addr}", GetType().Name, Address);
            Address.WithCacheOmit(true);
            // Reloads in the background, so the visible content stays until Set either updates it
            // in place or rebuilds it.
            Reload(true);
        }
    }
}
