/*
 * Shows a dashboard tab by loading a composite content container for the current address and
 * building one UI Toolkit view for each of its child containers. SetAddress and Reload both cancel
 * the previous load token and start LoadDataAsync, which fetches on a background thread, returns
 * to the main thread and then calls ShowError or Set. Set updates the existing views in place when
 * the child addresses match in order, and otherwise rebuilds the content element. The loading,
 * error and content panels are exclusive states, and SetUpNavigation reads which one is displayed
 * to wire focus navigation. A ContainerUpdatedMessage for the same address starts a background
 * reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Model.Tip.Request;
using ArApp.Bff.Model.Tip.Response;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements.Dashboard;
using Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status;
using Sydenor.UI.UIToolkit.Common.Elements.Scrollers;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Detail;
using PeldaRia.Utils.Threading;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Dashboard
{
    public class DashboardContentScreen : UitkScreen, IAddressableScreen, IScaling<DashboardScaling>, IHandle<ContainerUpdatedMessage>
    {
        /// <summary>
        /// Resolved in Awake and used by SetAddress, so Awake must run before any address is set.
        /// </summary>
        IViewAnalyticDataFactory viewAnalyticDataFactory;

        /// <summary>
        /// Replaced in SetAddress with the analytics path of each new address, even when that
        /// address is then rejected.
        /// </summary>
        private string analyticName = "DashboardContentScreen-empty";
        public override string AnalyticName => analyticName;
        protected override bool ApplySafeLeftOffset => true;
        public IScreenAddress Address { get; private set; }

        /// <summary>
        /// Token for the current load only; a newer SetAddress, Reload or Close cancels it, and
        /// LoadDataAsync then drops the stale result.
        /// </summary>
        CancellationTokenSource loadCts;

        Common.Elements.Dashboard.ContentMenu contentMenu;
        Common.Elements.Dashboard.Status.StatusBar statusBar;
        VisualElement content, error;
        Button tryAgainButton;
        VisualElement loading;

        /// <summary>
        /// Pairs each child container with its view, in the composite container's order; the view
        /// stays null when creation failed, so the content element holds only the non-null views,
        /// in the same order.
        /// </summary>
        readonly List<(IContentContainer, DetailContainerScript)> contentContainers = new List<(IContentContainer, DetailContainerScript)>();

        protected override void Awake()
        {
            base.Awake();
            viewAnalyticDataFactory = IoC.Get<IViewAnalyticDataFactory>();
        }

        public override void Close()
        {
            // Cancelling stops a pending load from touching views after the screen closes.
            loadCts?.Cancel();
            base.Close();
        }

        public override void OnEscape()
        {
            Screens.NavigateTo(new UserMenuScreenAddress());
        }

        public void SetAddress(IScreenAddress address)
        {
            // Compared before Address is overwritten; on the first call Address is still null.
            var contentProviderAddressesEqual = ContentContainerAddress.CommonExcludedParametersComparer.Equals(Address, address);
            // Read before any state change, so it reflects whether the previous content was
            // visible.
            var isDisplayed = content.GetDisplay();

            Address = address;
            ScreenAnalytics = viewAnalyticDataFactory.ScreenAnalyticsData(address);
            analyticName = ScreenAnalytics.AnalyticPath;

            // Any address outside the dashboard screen leaves the screen on its error panel.
            if (!Address.IsOfScreen(DashboardScreenAddress.Any))
            {
                Log.Error($"For {typeof(DashboardContentScreen)} is expected address of root DashboardScreen, address: {{Address}}",
                    Address);
                ShowError();
                return;
            }

            // The tab comes typed from the app's own addresses and as its name from links (go-to) and server content.
            if (!Address.TryGetParameter("active-tab", out DashboardScreenTab tab) &&
                !(Address.TryGetParameter("active-tab", out string tabName) && Enum.TryParse(tabName, out tab)))
            {
                Log.Error("Address doesn't include tab name param active-tab, address: {Address}", Address);
                ShowError();
                return;
            }

            // Highlights the menu button that matches the resolved tab.
            contentMenu.SetDashboardMode(Common.Elements.Dashboard.ContentMenu.ButtonFromTabType(tab));
            name = $"{nameof(DashboardContentScreen)}-{tab:G}";

            // Cancel before replacing, so only the newest address can apply its result.
            loadCts?.Cancel();
            loadCts = new CancellationTokenSource();

            // When the address is unchanged apart from excluded parameters and content is showing,
            // the current views stay visible while data refreshes; any other case clears them and
            // shows the loading panel.
            if (!(contentProviderAddressesEqual && isDisplayed))
            {
                ShowLoading();
                content.Clear();
                contentContainers.Clear();
            }

            // Started without awaiting; the result is applied on the main thread inside
            // LoadDataAsync.
            LoadDataAsync(address, loadCts.Token).AsyncCall();
        }


        private async Task LoadDataAsync(IAddressable address, CancellationToken ct = default)
        {
            // The fetch runs off the main thread; no UI element may be touched until the switch
            // back below.
            await Awaitable.BackgroundThreadAsync();

            IContentContainer container;

            try
            {
                container = await IoC.Get<IContentProvider>().GetContentContainerAsync(address, false, ct);
            }
            catch (Sydenor.Backend.ContentProvider.Exceptions.ContentProviderException e)
            {
                // A provider failure becomes a null container, which shows the error panel; other
                // exceptions are not caught here.
                Log.Error(e, "Failed to load content for detail screen {Address}", Address);
                container = null;
            }
            catch (OperationCanceledException)
            {
                //it's fine
                return;
            }

            await Awaitable.MainThreadAsync();

            // A null panel means the root is detached from the UI, and cancellation means a newer
            // load owns the screen, so both results are discarded.
            if (root.panel == null || ct.IsCancellationRequested)
                return;

            if (container == null)
                ShowError();
            else
                Set(container);
        }

        void Reload(bool reloadInBackground)
        {
            // Does nothing until SetAddress has stored an address, for example if try again is
            // pressed first.
            if (Address == null)
                return;

            loadCts?.Cancel();
            loadCts = new CancellationTokenSource();

            // A background reload keeps whichever panel is currently shown.
            if (!reloadInBackground)
                ShowLoading();

            LoadDataAsync(Address, loadCts.Token).AsyncCall();
        }

        void Set(IContentContainer container)
        {
            // Null or non-composite containers both end on the error panel.
            if (container is not ICompositeContentContainer ccc)
            {
                Log.Error($"{typeof(DashboardContentScreen)} can handle only composite content containers. Actual container type: {{ContainerType}}, address: {{Address}}",
                    container?.GetType()?.Name, Address);
                ShowError();
                return;
            }

            if (TryUpdateCurrentContainers(ccc.Containers))
            {
                //we updated in place, only make sure the content is visible
                if (!content.GetDisplay())
                    ShowContent();
                return;
            }

            //different containers, we have to recreate the whole view
            content.Clear();
            contentContainers.Clear();
            // Starts every entry with a null view so that index i always maps to child container
            // i, even when creation below fails.
            contentContainers.AddRange(ccc.Containers.Select(x => (x, (DetailContainerScript)null)));

            for (var i = 0; i < contentContainers.Count; i++)
            {
                var containerX = contentContainers[i].Item1;
                try
                {
                    var view = UitkContainerViews.CreateFromContainer(containerX);
                    contentContainers[i] = (containerX, view);
                    content.Add(view.Root);
                }
                catch (Exception e)
                {
                    // One failing view is logged and skipped; the rest still build and content is
                    // shown.
                    Log.Error(e, "DashboardContentScreen can't create view for {Type} ({e})", containerX.GetType().FullName, e);
                }
            }

            ShowContent();
        }

        /// <summary>
        /// If updated containers are the same as current containers, we can try update them in place.
        /// This prevents "jumping" when containers update in the background
        /// </summary>
        private bool TryUpdateCurrentContainers(IReadOnlyList<IContentContainer> updatedContainers)
        {
            // In-place update needs the same count and the same addresses in the same order.
            // Example: current [A, B] and updated [A, B] differing only in excluded parameters
            // updates in place; updated [A, C] returns false and Set rebuilds.
            if (!contentContainers.Select(x => x.Item1.Address)
                .SequenceEqual(updatedContainers.Select(x => x.Address),
                    ContentContainerAddress.CommonExcludedParametersComparer))
            {
                return false;
            }

            for (var i = 0; i < contentContainers.Count; i++)
            {
                var updated = updatedContainers[i];
                try
                {
                    // An existing view is re-initialised with the new data and its element stays
                    // in the tree.
                    if (contentContainers[i].Item2 != null)
                    {
                        contentContainers[i].Item2.InitContainer(updated);
                        contentContainers[i] = (updated, contentContainers[i].Item2);
                        continue;
                    }

                    // A view that failed earlier gets another creation attempt here.
                    var view = UitkContainerViews.CreateFromContainer(updated);
                    contentContainers[i] = (updated, view);
                    // The element index equals the number of existing views before i. Example:
                    // views [v0, null, v2] creating at i = 1 gives index 1, placing it before v2's
                    // element.
                    var viewIndex = contentContainers.Take(i).Count(x => x.Item2 != null);
                    content.Insert(viewIndex, view.Root);
                }
                catch (Exception e)
                {
                    Log.Error(e, "DashboardContentScreen can't update/create view for {Type} ({e})", updated.GetType().FullName, e);
                }
            }

            return true;
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            // Reset to the empty name until SetAddress names the screen by tab.
            name = $"{nameof(DashboardContentScreen)}-empty";
            contentMenu = new Common.Elements.Dashboard.ContentMenu(root.AssertQ("ContentMenu"), Common.Elements.Dashboard.ContentMenu.ContentMenuButton.Back);
            statusBar = new Common.Elements.Dashboard.Status.StatusBar(root.AssertQ("StatusBar"));
            content = root.AssertQ(className: "dynamic-content");
            error = root.AssertQ(className: "dynamic-error-view");
            tryAgainButton = error.AssertQ<Button>();
            loading = root.AssertQ(className: "dynamic-loading");

            // The instance is discarded; only its construction is needed.
            _ = new BackToBeginningButton(root.AssertQ<Button>("BackToTop"), root.AssertQ<ScrollView>("ContentScrollView"));

            // Try again reloads in the foreground, showing the loading panel.
            tryAgainButton.Clicked(() => Reload(false));

            // The screen starts in the loading state until the first load completes.
            ShowLoading();
        }

        void ShowError()
        {
            content.SetDisplay(false);
            error.SetDisplay(true);
            loading.SetDisplay(false);
            ReScan();
        }

        void ShowLoading()
        {
            content.SetDisplay(false);
            error.SetDisplay(false);
            loading.SetDisplay(true);
            ReScan();
        }

        void ShowContent()
        {
            content.SetDisplay(true);
            error.SetDisplay(false);
            loading.SetDisplay(false);
            ReScan();
            // Focus moves to the navigation default through the content element's scheduler after
            // 10 ms rather than immediately.
            content.schedule.Execute(() => navigation.FocusDefault()).ExecuteLater(10);
        }

        protected override VisualElement GetTooltipContent(string key, VisualElement target)
        {
            // The first view that returns a tooltip for the key wins; null views are skipped.
            foreach (var (_, view) in contentContainers)
            {
                var tooltip = view?.TryBuildTooltip(key, target);
                if (tooltip != null) return tooltip;
            }

            return base.GetTooltipContent(key, target);
        }

        protected override void SetUpNavigation(UitkNavigation navigation)
        {
            // While loading, only the status bar and the menu are reachable, with the menu focused
            // by default.
            if (loading.GetDisplay())
            {
                statusBar.NestedNavigation(navigation, default, default, contentMenu.Root, default);
                contentMenu.NestedNavigation(navigation, default, default, default, statusBar);
                navigation.Default = contentMenu;
                return;
            }

            // On error, the try again button sits below the status bar and right of the menu, and
            // takes default focus.
            if (error.GetDisplay())
            {
                statusBar.NestedNavigation(navigation, default, tryAgainButton, contentMenu.Root, default);
                contentMenu.NestedNavigation(navigation, default, default, default,
                    UitkNavigationExtensions.OneOf(new UitkNavigation.NavTarget[] { statusBar, tryAgainButton }));
                tryAgainButton.Navigation(navigation).Up(statusBar.Root).Left(contentMenu.Root);
                navigation.Default = tryAgainButton;
                return;
            }

            // Views that failed to build are left out, so navigation links only real elements.
            var views = contentContainers.Where(x => x.Item2 != null).Select(x => x.Item2).ToList();
            for (var i = 0; i < views.Count; i++)
            {
                var currentView = views[i];
                if (currentView == null) continue;

                // Targets above are the earlier views nearest first, then the status bar. Example:
                // at i = 2 this is [v1, v0, statusBar].
                var above = views.Take<UitkTemplateScript>(i).Reverse().Append(statusBar).Select(x => new UitkNavigation.NavTarget(x.Root)).ToArray();
                // The last view gets an empty list of targets below.
                var below = views.Skip(i + 1).Select(x => new UitkNavigation.NavTarget(x.Root)).ToArray();
                var left = contentMenu.Root;

                currentView.NestedNavigation(navigation, new UitkNavigation.NavInstruction(above), new UitkNavigation.NavInstruction(below),
                    new UitkNavigation.NavInstruction(left));
            }

            statusBar.NestedNavigation(navigation, default, content, contentMenu.Root, default);
            contentMenu.NestedNavigation(navigation, default, default, default,
                UitkNavigationExtensions.OneOf(new UitkNavigation.NavTarget[] { statusBar, content }));
            navigation.Default = contentMenu.Root;
        }

        void IHandle<ContainerUpdatedMessage>.Handle(ContainerUpdatedMessage message)
        {
            // Updates for other addresses are ignored, using the same comparer as SetAddress.
            if (!ContentContainerAddress.CommonExcludedParametersComparer.Equals(message.Address, Address))
                return;

            if (Log.IsDebugEnabled && Sydenor.Backend.Settings.AppConfig.DebugLog.DebugContentProviders)
                Log.Debug("Updating {What} of address {Addr}", GetType().Name, Address);

            Address.WithCacheOmit(true);

            // A background reload keeps the current content visible, and Set then updates the
            // views in place when the child addresses still match.
            Reload(true);
        }
    }
}
