/*
 * Shows workout search results as small tiles in a scrolling grid, switching between searching,
 * more characters needed, no results, error and results views. Typing and the duration and tag
 * filter bar build a new WorkoutFilterData and assign it to the controller. The controller reloads
 * on every filter change and calls back into OnLoadingStart, OnMoreCharacters, OnLoadError,
 * SetTags and TilesLoaded. Reaching the bottom of the list asks the controller for the next page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Search;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Scrollers;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Search.WorkoutSearch
{
    /// <summary>
    /// Workout search: a search field, the duration and tag filter bar and the result tiles,
    /// loaded page by page as the list is scrolled to its end.
    /// </summary>
    public class WorkoutSearchScreen : UitkScreen, IScaling<DashboardScaling>
    {
        private WorkoutSearchController controller;
        private Common.Elements.Dashboard.ContentMenu contentMenu;
        private Common.Elements.Dashboard.Status.StatusBar statusBar;
        private WorkoutSearchFilterBar filterBar;
        private TextFieldContainer searchField;
        private Label resultsHeader;
        private VisualElement results;
        private VisualElement noResults;
        private VisualElement searching;
        private VisualElement moreCharacters;
        private VisualElement error;
        private Button tryAgain;

        private enum ContentState
        {
            Searching,
            MoreCharacters,
            NoResults,
            Error,
            ResultsReady
        }

        public override string AnalyticName => "workout-search";

        protected override bool ApplySafeLeftOffset => true;

        protected override UitkScreenController CreateController() =>
            controller = gameObject.AddComponent<WorkoutSearchController>();

        public override void OnEscape() => Close();

        protected override void LoadViews()
        {
            base.LoadViews();

            contentMenu = new Common.Elements.Dashboard.ContentMenu(root.AssertQ("ContentMenu"), Close);
            statusBar = new Common.Elements.Dashboard.Status.StatusBar(root.AssertQ("StatusBar"));

            filterBar = new WorkoutSearchFilterBar(root.AssertQ("FilterBar"));
            // Filter bar changes go to the controller, which throws unless it gets a
            // WorkoutFilterData.
            filterBar.FilterChanged = controller.ApplySearchOptions;
            searchField = new TextFieldContainer(root.AssertQ("SearchContainer"));
            searchField.RegisterValueChangedCallback(evt =>
            {
                var filter = controller.CurrentFilter;
                // The new filter keeps duration, selected tags and AllPublic, and swaps in only
                // the trimmed text; null becomes empty. Assigning it makes the controller reload
                // unless the filter is equal to the current one.
                controller.CurrentFilter = new Backend.Workout.Search.WorkoutFilterData(filter.Duration.min, filter.Duration.max,
                    evt.newValue?.Trim() ?? string.Empty, filter.SelectedTags, filter.AllPublic);
            });

            var content = root.AssertQ("Content");
            resultsHeader = content.AssertQ<Label>("ResultsHeader");
            results = content.AssertQ("Results");
            noResults = content.AssertQ("NoResults");
            searching = content.AssertQ("Searching");
            moreCharacters = content.AssertQ("MoreCharacters");
            error = content.AssertQ("Error");
            tryAgain = error.AssertQ<Button>("TryAgainButton");
            // Try again reruns the first-page search with the current filter.
            tryAgain.Clicked(controller.Reload);

            var scrollView = root.AssertQ<ScrollView>("ScrollView");
            // Scrolling covers user movement. The geometry change covers content or viewport size
            // changes that bring the bottom into view with no scroll.
            scrollView.verticalScroller.valueChanged += _ => OnScroll(scrollView);
            scrollView.RegisterCallback<GeometryChangedEvent>(_ => OnScroll(scrollView));
            new BackToBeginningButton(root.AssertQ<Button>("BackToTop"), scrollView);

            // Clears any tiles left in the template before the first search is started.
            results.Clear();
            controller.Reload();
        }

        public void SetTags(IReadOnlyList<FilterTagGroup> tagGroups)
        {
            // The bar starts from the controller's current filter, so tags chosen before the tags
            // arrived are shown as chosen.
            filterBar.Init(tagGroups, controller.CurrentFilter);
            ReScan();
        }

        public void OnLoadingStart() => UpdateContentState(ContentState.Searching);

        public void OnMoreCharacters() => UpdateContentState(ContentState.MoreCharacters);

        /// <summary>
        /// Only first-page failures reach here; the controller just logs errors on later pages.
        /// </summary>
        public void OnLoadError() => UpdateContentState(ContentState.Error);

        /// <summary>
        /// Incremental loads append the tiles past those already shown; others replace them.
        /// </summary>
        public void TilesLoaded(List<BaseTileViewModel> models, bool incremental, int? totalCount = null, string headerTitle = null)
        {
            if (incremental)
            {
                // Models holds every tile loaded so far. Starting at the current child count adds
                // just the new page: 48 shown and 96 models adds indexes 48 to 95.
                for (var i = results.childCount; i < models.Count; i++)
                {
                    AddTile(models[i]);
                }
            }
            else if (models.Count == 0)
            {
                UpdateContentState(ContentState.NoResults);
            }
            else
            {
                results.Clear();
                models.ForEach(AddTile);
                // The header title wins over the total. A null title with a total of 75 shows
                // "75"; with neither, the header is hidden.
                resultsHeader.SetTextOrHide(headerTitle ?? totalCount?.ToString());
                UpdateContentState(ContentState.ResultsReady);
            }
            ReScan();
        }

        private void AddTile(BaseTileViewModel model)
        {
            try
            {
                var tile = UitkTileAssets.CreateFromViewModel(model, TileSizeType.Small);
                tile.SetGridMargins();
                results.Add(tile.Root);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to create tile for model {Model}", model?.GetType());
            }
        }

        private void UpdateContentState(ContentState state)
        {
            // Callbacks that come before LoadViews has run find no elements and change nothing.
            if (results == null)
            {
                return;
            }
            results.SetDisplay(state is ContentState.ResultsReady);
            // In the results state, the header shows only if it has text.
            resultsHeader.SetDisplay(state is ContentState.ResultsReady && !string.IsNullOrEmpty(resultsHeader.text));
            noResults.SetDisplay(state is ContentState.NoResults);
            searching.SetDisplay(state is ContentState.Searching);
            moreCharacters.SetDisplay(state is ContentState.MoreCharacters);
            error.SetDisplay(state is ContentState.Error);
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            // Focus starts in the search field, and the content menu's right edge goes to the
            // first of search field, filter bar, results or try-again that can take it.
            navigationToSet.Default = searchField.Root;
            statusBar.NestedNavigation(navigationToSet, default, searchField.Root, contentMenu, default);
            contentMenu.NestedNavigation(navigationToSet, default, default, default,
                UitkNavigationExtensions.OneOf(searchField.Root, filterBar.Root, results, tryAgain));
            searchField.Root.Navigation(navigationToSet).Up(statusBar).Down(filterBar.Root, results, tryAgain)
                .Left(contentMenu);
            filterBar.NestedNavigation(navigationToSet, searchField.Root, UitkNavigationExtensions.OneOf(results, tryAgain), contentMenu);

            // Tiles become focusable and navigate among themselves. They leave to the content menu
            // on the left and to the filter bar or search field above.
            var children = results.Children().ToList();
            foreach (var tile in children)
            {
                tile.focusable = true;
                tile.Navigation(navigationToSet).Left(children, contentMenu).Right(children)
                    .Up(children, filterBar.Root, searchField.Root).Down(children);
            }
            tryAgain.Navigation(navigationToSet).Up(filterBar.Root, searchField.Root).Left(contentMenu);
        }

        private void OnScroll(ScrollView scrollView)
        {
            // Near the end of the list the next page is asked for.
            if (scrollView.contentContainer.layout.height - scrollView.contentRect.height - scrollView.scrollOffset.y < 1
                && results.childCount > 5)
            {
                controller.TryLoadMore();
            }
        }
    }
}
