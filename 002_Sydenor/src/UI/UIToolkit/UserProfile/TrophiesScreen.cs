/*
 * Shows the user's route-segment trophies as a paged list and switches between loading, error and
 * content views. LoadViews wires the list's create, bind and load-more callbacks, then starts the
 * first page through Reload. LoadMore appends further pages, but only while the previous page came
 * back full. Both paths share one cancellation source, so starting either load cancels the other,
 * and Close cancels whatever is running. Each load fetches on a background thread, returns to the
 * main thread and drops its result if the panel is gone or the token was cancelled; navigation is
 * then rebuilt for whichever view is showing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Content;
using Sydenor.Backend.Route.RouteSegments.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.RouteSegments;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Dashboard;
using Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status;
using Sydenor.UI.UIToolkit.Common.Elements.Scrollers;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Sydenor.UI.UIToolkit.UserProfile
{
    public class TrophiesScreen : UitkScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// Page size for every request; a page of exactly this many items is taken as a sign that
        /// more may follow.
        /// </summary>
        const int LoadItemLimit = 48;

        public override string AnalyticName => "trophies-screen";

        Vector2Int? IScaling.MinimumReferenceResolution => new Vector2Int(1500, 640);

        protected override bool ApplySafeLeftOffset => true;

        Common.Elements.Dashboard.ContentMenu contentMenu;
        Common.Elements.Dashboard.Status.StatusBar statusBar;
        VisualElement content;
        VisualElement error;
        Button tryAgainButton;
        VisualElement loading;
        VerticalListView trophyList;

        IRouteManager routeManager;
        CancellationTokenSource loadCts;
        /// <summary>
        /// Set only by Set, and cleared at the start of every load, so load-more triggers that
        /// arrive while a page is fetching do nothing.
        /// </summary>
        bool canLoadMore;

        protected override void LoadViews()
        {
            base.LoadViews();

            routeManager = IoC.Get<IRouteManager>();

            contentMenu = new Common.Elements.Dashboard.ContentMenu(root.AssertQ("ContentMenu"), Close);
            statusBar = new Common.Elements.Dashboard.Status.StatusBar(root.AssertQ("StatusBar"));

            content = root.AssertQ<VisualElement>(null, "dynamic-content");
            error = root.AssertQ<VisualElement>(null, "dynamic-error-view");
            tryAgainButton = error.AssertQ<Button>();
            loading = root.AssertQ<VisualElement>(null, "dynamic-loading");
            new BackToBeginningButton(root.AssertQ<Button>("BackToTop"), root.AssertQ<ScrollView>("ScrollView"));
            trophyList = content.AssertQ<VerticalListView>();
            trophyList.RelativeRoot = root;
            trophyList.ScrollViewToObserve = root.AssertQ<ScrollView>();

            trophyList.OnItemCreate = item =>
            {
                AutomaticTranslation(item);
                ReScan();
            };
            trophyList.OnItemBind = (item, data) => Bind(item, (RouteSegmentTrophy)data);
            trophyList.OnLoadMoreTrigger = LoadMore;

            // Reload runs last, after every list callback is attached, so the first page binds
            // through Bind.
            tryAgainButton.Clicked(Reload);

            Reload();
        }

        public override void Close()
        {
            // Cancelling keeps a load that finishes after closing from touching the view.
            loadCts?.Cancel();
            base.Close();
        }

        public override void OnEscape() => Close();

        async Task LoadDataAsync(CancellationToken ct = default)
        {
            canLoadMore = false;

            List<RouteSegmentTrophy> trophies = null;

            // The fetch runs off the main thread; the view is only changed after MainThreadAsync
            // below.
            await Awaitable.BackgroundThreadAsync();

            try
            {
                trophies = await routeManager.GetRouteSegmentTrophiesAsync(0, LoadItemLimit, ct);
            }
            catch (OperationCanceledException) { return; }
            catch (Exception e)
            {
                // Any failure other than cancellation leaves trophies null, which shows the error
                // view with its try-again button.
                Log.Error(e, "Loading trophy list has failed");
            }

            await Awaitable.MainThreadAsync();

            // A null panel means the root is no longer attached, for example after Close.
            if (root.panel == null || ct.IsCancellationRequested) return;

            // An empty list is not an error: Set shows the content view with no rows and sets
            // canLoadMore to false, since 0 differs from 48.
            if (trophies == null) { ShowError(); }
            else { Set(trophies, false); }
        }

        async Task LoadMoreAsync(CancellationToken ct = default)
        {
            canLoadMore = false;
            try
            {
                await Awaitable.BackgroundThreadAsync();

                // The offset is the number of rows already held, so after one full page the
                // request is for offset 48, limit 48.
                List<RouteSegmentTrophy> trophies = await routeManager.GetRouteSegmentTrophiesAsync(trophyList.Data.Count, LoadItemLimit, ct);

                await Awaitable.MainThreadAsync();

                // An empty page returns without calling Set, so canLoadMore stays false and paging
                // stops; failures are only logged and the rows already shown stay.
                if (root.panel == null || ct.IsCancellationRequested || trophies.Count == 0) return;

                Set(trophies, true);
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                Log.Error(e, "Loading more trophies has failed {Offset} + {Limit}", trophyList.Data.Count, LoadItemLimit);
            }
        }

        private void Reload()
        {
            ShowLoading();
            // The previous source is cancelled before it is replaced so that only the newest load
            // can update the view.
            loadCts?.Cancel();
            loadCts = new CancellationTokenSource();
            LoadDataAsync(loadCts.Token).AsyncCall(logMethod: "Reload");
        }

        private void LoadMore()
        {
            // canLoadMore is false while any load is running and after a short page, so this guard
            // stops duplicate or pointless requests.
            if (!canLoadMore) return;

            loadCts?.Cancel();
            loadCts = new CancellationTokenSource();
            LoadMoreAsync(loadCts.Token).AsyncCall(logMethod: "LoadMore");
        }

        void Set(List<RouteSegmentTrophy> data, bool additional)
        {
            // For example, a page of 48 rows enables another request, while a page of 30 ends
            // paging.
            canLoadMore = data.Count == LoadItemLimit;

            // Appending builds a new list and assigns it to Data; if Data is not a List of
            // trophies, the new page replaces it instead.
            if (additional && trophyList.Data is List<RouteSegmentTrophy> old) { trophyList.Data = old.Concat(data).ToList(); }
            else { trophyList.Data = data; }

            ShowContent();
        }

        void Bind(VisualElement trophyElement, RouteSegmentTrophy trophy)
        {
            var background = trophyElement.AssertQ<VisualElement>("TrophyBackground");
            // At most one of the three type classes is switched on; segment types other than these
            // three get none.
            background.EnableInClassList("type-climb", (trophy.Segment.Type == ArApp.Bff.Model.Response.RouteSegmentType.CLIMB));
            background.EnableInClassList("type-sprint", (trophy.Segment.Type == ArApp.Bff.Model.Response.RouteSegmentType.SPRINT));
            background.EnableInClassList("type-rolling", (trophy.Segment.Type == ArApp.Bff.Model.Response.RouteSegmentType.ROLLING));
            trophyElement.AssertQ<VisualElement>("Glow").style.backgroundImage = new StyleBackground(RouteSegmentResources.GetTrophyGlowImage(trophy));
            trophyElement.AssertQ<Label>("Date").text = trophy.RewardedAt.ToShortDateString();
            trophyElement.AssertQ("TrophyImage").style.backgroundImage = new StyleBackground(RouteSegmentResources.GetTrophyImage(trophy));

            var nameBox = trophyElement.AssertQ<VisualElement>("NameBox");
            nameBox.AssertQ<Label>("Place").text = trophy.Title.ToUpper();
            nameBox.AssertQ<Label>("Name").text = trophy.Segment.Name;
            nameBox.AssertQ<Label>("Category").SetTextOrHide(trophy.Segment.ClimbCategory);

            var resultBox = trophyElement.AssertQ<VisualElement>("ResultBox");
            resultBox.AssertQ<Label>("Time").text = trophy.TimeSeconds.Format(TimeFormat.Style2);
            // The leaderboard button is bound again every time this row element is reused for
            // another trophy.
            resultBox.AssertQ<Button>().AsyncClicked(trophy.LeaderboardUrl.Process);

            var routeBox = trophyElement.AssertQ<VisualElement>("RouteBox");
            routeBox.AssertQ<Label>("RouteName").text  = trophy.RouteName;
            // RouteId is held as a string and is parsed to an int only when the button is clicked.
            routeBox.AssertQ<Button>().Clicked(() => Screens.Push(new RouteDetailScreenAddress(int.Parse(trophy.RouteId))));
        }

        /// <summary>
        /// Each of the three Show methods makes exactly one of content, error and loading visible
        /// and then calls ReScan.
        /// </summary>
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
        }

        /// <summary>
        /// The links are picked by the visible view: during loading only the status bar and the
        /// content menu are linked to each other.
        /// </summary>
        protected override void SetUpNavigation(UitkNavigation navigation)
        {
            if (loading.GetDisplay())
            {
                statusBar.NestedNavigation(navigation, left: contentMenu.Root);
                contentMenu.NestedNavigation(navigation, up: statusBar);
                navigation.Default = contentMenu;
            }
            else if (error.GetDisplay())
            {
                statusBar.NestedNavigation(navigation, down: tryAgainButton, left: contentMenu.Root);
                // Moving up from the menu offers both the status bar and the try-again button as
                // targets.
                contentMenu.NestedNavigation(navigation, up: UitkNavigationExtensions.OneOf(new UitkNavigation.NavTarget[] { statusBar, tryAgainButton }));
                tryAgainButton.Navigation(navigation).Up(statusBar.Root).Left(contentMenu.Root);
                navigation.Default = tryAgainButton;
            }
            else
            {
                // Each button in every created row first passes moves to the list, and it also
                // names the menu on the left and the status bar above.
                foreach (var button in trophyList.AllCreatedItems.SelectMany(x => x.Query<Button>().ToList()))
                {
                    button.Navigation(navigation)
                        .Left(trophyList, contentMenu)
                        .Right(trophyList)
                        .Up(trophyList, statusBar)
                        .Down(trophyList);
                }

                statusBar.NestedNavigation(navigation, down: trophyList, left: contentMenu.Root);
                // Moving up from the menu offers the status bar and the content area, and moving
                // right goes to the list.
                contentMenu.NestedNavigation(navigation, up: UitkNavigationExtensions.OneOf(new UitkNavigation.NavTarget[] { statusBar, content }), right: trophyList);
            }
        }
    }
}
