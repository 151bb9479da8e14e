/*
 * Shows training plan tiles under a row of category filter buttons, while the
 * TrainingPlansScreenController does the loading. LoadViews starts a reload and shows the
 * searching panel. The controller then calls back into SetTags, TilesLoaded, OnLoadError and
 * ApplyFiltersFromPanel. UpdateContentState shows exactly one of four content panels at a time.
 * Scrolling to the bottom asks the controller for more items, which come back as incremental
 * TilesLoaded calls. Each filter button opens the controller's filter panel for its own category
 * slug.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Dashboard;
using Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status;
using Sydenor.UI.UIToolkit.Common.Elements.Scrollers;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Sydenor.UI.UIToolkit.Search.RouteSearch
{
    public class TrainingPlansScreen : UitkScreen, IScaling<DashboardScaling>
    {
        /// <summary>
        /// Assigned in CreateController. LoadViews calls Reload on it, so it must exist before the
        /// views load.
        /// </summary>
        private TrainingPlansScreenController controller;
        private Common.Elements.Dashboard.ContentMenu contentMenu;
        private Common.Elements.Dashboard.Status.StatusBar statusBar;
        private VisualTreeAsset filterButtonTemplate;
        private VisualElement filters;
        private VisualElement results;
        private VisualElement noResults;
        private VisualElement searching;
        private VisualElement error;
        private Button tryAgain;

        /// <summary>
        /// Each value maps to one content panel, and UpdateContentState shows only that panel.
        /// </summary>
        private enum ContentState
        {
            Searching,
            NoResults,
            Error,
            ResultsReady
        }

        public override string AnalyticName => "training-plans";

        protected override bool ApplySafeLeftOffset => true;

        protected override UitkScreenController CreateController() =>
            controller = gameObject.AddComponent<TrainingPlansScreenController>();

        public override void OnEscape() => Close();

        protected override void LoadViews()
        {
            base.LoadViews();
            contentMenu = new Common.Elements.Dashboard.ContentMenu(root.AssertQ("ContentMenu"), Close);
            statusBar = new Common.Elements.Dashboard.Status.StatusBar(root.AssertQ("StatusBar"));

            var content = root.AssertQ("Content");
            results = content.AssertQ("Results");
            noResults = content.AssertQ("NoResults");
            searching = content.AssertQ("Searching");
            error = content.AssertQ("Error");
            tryAgain = error.AssertQ<Button>("TryAgainButton");
            tryAgain.Clicked(controller.Reload);

            filters = root.AssertQ("Filters");
            // The first child laid out in Filters serves as the template for every filter button,
            // so the layout needs at least one child there. It is cleared right after.
            filterButtonTemplate = filters[0].GetTemplate();
            filters.Clear();

            var scrollView = root.AssertQ<ScrollView>("ScrollView");
            // Checking again on geometry change lets a load-more happen when new tiles fail to
            // fill the view, even if no scroll event fires.
            scrollView.verticalScroller.valueChanged += _ => OnScroll(scrollView);
            scrollView.RegisterCallback<GeometryChangedEvent>(
                e => OnScroll(scrollView)); //recalculate on layout change also

            new BackToBeginningButton(root.AssertQ<Button>("BackToTop"), scrollView);
            results.Clear();
            controller.Reload();
            OnLoadingStart();
        }

        public void SetTags(IReadOnlyList<TagsContractData> tagCategories)
        {
            filters.Clear();
            foreach (var tagCategory in tagCategories)
            {
                var filterButton = filterButtonTemplate.CloneTree().AssertQ<Button>();
                filterButton.text = tagCategory.Name.ToUpper();
                // A local copy, so that each click lambda captures its own category slug.
                var categorySlug = tagCategory.Slug;
                filterButton.userData = categorySlug;
                // For example, slug "duration" gives the name "FilterButton-duration".
                filterButton.name = "FilterButton-" + categorySlug;
                filterButton.Clicked(() => controller.ShowFilterPanel(categorySlug));
                filters.Add(filterButton);
            }

            ReScan();
        }


        public void OnLoadingStart()
        {
            UpdateContentState(ContentState.Searching);
        }

        public void OnLoadError()
        {
            UpdateContentState(ContentState.Error);
        }

        public void TilesLoaded(List<BaseTileViewModel> models, bool incremental)
        {
            // Incremental calls expect the full list and add only what lies past the tiles already
            // shown. With 10 children and 15 models, indices 10 to 14 are added. The content state
            // is left as it is.
            if (incremental)
                for (var i = results.childCount; i < models.Count; i++)
                    AddTile(models[i]);
            else
            {
                // An empty full load leaves any old tiles in results but hides them behind the
                // no-results panel.
                if (models.Count == 0)
                    UpdateContentState(ContentState.NoResults);
                else
                {
                    results.Clear();
                    foreach (var t in models)
                        AddTile(t);
                    UpdateContentState(ContentState.ResultsReady);
                }
            }

            ReScan();
        }

        private void AddTile(BaseTileViewModel tileModel)
        {
            // One tile that fails is logged and skipped, so the other tiles still load.
            try
            {
                var tile = UitkTileAssets.CreateFromViewModel(tileModel, TileSizeType.Small);
                tile.SetGridMargins();
                results.Add(tile.Root);
            }
            catch (Exception e)
            {
                Debug.LogError(
                    $"Failed to create tile for model {tileModel?.GetType()}: {e.Message}");
            }
        }


        /// <summary>
        /// Each tuple is matched to a filter button by its category slug (Item1). Item2 switches
        /// the "selected" class, and Item3 becomes the button text. First throws if any button has
        /// no matching tuple.
        /// </summary>
        public void ApplyFiltersFromPanel(List<(string Item1, bool Item2, string Item3)> filterData)
        {
            var buttons = filters.Query<Button>().ToList();
            foreach (var b in buttons)
            {
                var slug = b.userData as string;
                var vm = filterData.First(x => x.Item1 == slug);
                b.EnableInClassList("selected", vm.Item2);
                b.text = vm.Item3.ToUpper();
            }
        }

        /// <summary>
        /// Switching each panel by state keeps exactly one visible.
        /// </summary>
        private void UpdateContentState(ContentState state)
        {
            results.SetDisplay(state is ContentState.ResultsReady);
            noResults.SetDisplay(state is ContentState.NoResults);
            searching.SetDisplay(state is ContentState.Searching);
            error.SetDisplay(state is ContentState.Error);
        }


        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            navigationToSet.Default = contentMenu;
            statusBar.NestedNavigation(navigationToSet, default,
                UitkNavigationExtensions.OneOf(filters, results, tryAgain), contentMenu, default);
            contentMenu.NestedNavigation(navigationToSet, default, default, default,
                UitkNavigationExtensions.OneOf(filters, results, tryAgain, statusBar));

            // Left and Right move among the filter buttons, with the content menu to the left of
            // the first one. Down goes to the results, or to Try Again when there are no results.
            var filterButtons = filters.Query<Button>().ToList();
            foreach (var button in filterButtons)
            {
                button.Navigation(navigationToSet).Left(filters, contentMenu)
                    .Right(filters)
                    .Up(statusBar)
                    .Down(results, tryAgain);
            }

            var children = results.Children().ToList();
            foreach (var visualElement in children)
            {
                // Tiles are made focusable here so that keyboard or gamepad navigation can land on
                // them.
                visualElement.focusable = true;
                visualElement.Navigation(navigationToSet).Left(children, contentMenu)
                    .Right(children)
                    .Up(children, filters, statusBar)
                    .Down(children);
            }


            tryAgain.Navigation(navigationToSet).Up(filters, statusBar).Left(contentMenu);
        }


        /// <summary>
        /// The distance left to scroll is the content height minus the viewport height minus the
        /// scroll offset. With content 2000, viewport 800 and offset 1199.5, that leaves 0.5, which
        /// is under 1, so more items are requested. This only happens when more than 5 tiles are
        /// shown.
        /// </summary>
        private void OnScroll(ScrollView scrollView)
        {
            if (scrollView.contentContainer.layout.height - scrollView.contentRect.height -
                scrollView.scrollOffset.y < 1 && results.childCount > 5)
            {
                controller.TryLoadMore();
            }
        }
    }
}
