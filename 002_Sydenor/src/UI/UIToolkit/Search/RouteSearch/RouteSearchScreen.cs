/*
 * Shows route search results as small tiles in a scrolling grid and switches between five content
 * states: searching, more characters needed, no results, error and results. Typing and the filter
 * bar change the filter held by RouteSearchController, and the controller reports back through
 * OnLoadingStart, OnMoreCharacters, OnLoadError and TilesLoaded. Scrolling to the bottom asks the
 * controller for the next page. A user filter may be set before or after the views load;
 * initialFilter carries it until LoadViews can apply it. In workout selection mode, a route tile's
 * click hands its route id to the controller instead of using the tile's default action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Search;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Scrollers;
using Sydenor.UI.UIToolkit.Common.Elements.Tiles;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Sydenor.UI.UIToolkit.Search.RouteSearch
{
    /// <summary>
    /// Route search: a search field, the tag filter bar and the result tiles, loaded page by page
    /// as the list is scrolled to its end. Opened for a workout, a tile picks the route for it
    /// instead of opening the route's detail.
    /// </summary>
    public class RouteSearchScreen : UitkScreen, IScaling<DashboardScaling>
    {
        private RouteSearchController controller;
        private Common.Elements.Dashboard.ContentMenu contentMenu;
        private Common.Elements.Dashboard.Status.StatusBar statusBar;
        private RouteSearchFilterBar filterBar;
        private TextFieldContainer searchField;
        private Button filtersButton;
        private Label resultsHeader;
        private VisualElement results;
        private VisualElement noResults;
        private VisualElement searching;
        private VisualElement moreCharacters;
        private VisualElement error;
        private Button tryAgain;
        /// <summary>
        /// Set by SetInitialUserFilter. It is kept so LoadViews can apply it when the filter
        /// arrives before the views exist.
        /// </summary>
        private RouteFilterData initialFilter;

        private enum ContentState
        {
            Searching,
            MoreCharacters,
            NoResults,
            Error,
            ResultsReady
        }

        public override string AnalyticName => "route-search";

        protected override bool ApplySafeLeftOffset => true;

        protected override UitkScreenController CreateController() =>
            controller = gameObject.AddComponent<RouteSearchController>();

        public override void OnEscape() => Close();

        /// <summary>
        /// Tiles pick a route for the workout with this id.
        /// </summary>
        public void SetForWorkoutSelection(string workoutId) => controller.WorkoutSelectionId = workoutId;

        /// <summary>
        /// Starts the search with only the routes this user created.
        /// </summary>
        public void SetInitialUserFilter(string firebaseUid)
        {
            // Starts from the default filter and keeps only one author, the given uid, in the
            // copy.
            initialFilter = RouteFilterData.DefaultState.CopyWith(f => f.Authors = new List<string> { firebaseUid });
            // A null results field means LoadViews has not run yet. In that case only
            // initialFilter is stored, and LoadViews applies it before its first Reload.
            if (results != null)
            {
                controller.CurrentFilter = initialFilter;
                ApplyFiltersFromPanel(initialFilter);
            }
        }

        protected override void LoadViews()
        {
            base.LoadViews();

            contentMenu = new Common.Elements.Dashboard.ContentMenu(root.AssertQ("ContentMenu"), Close);
            statusBar = new Common.Elements.Dashboard.Status.StatusBar(root.AssertQ("StatusBar"));

            filterBar = new RouteSearchFilterBar(root.AssertQ("FilterBar"));
            // Filter bar changes go straight to the controller as search options.
            filterBar.FilterChanged = controller.ApplySearchOptions;
            searchField = new TextFieldContainer(root.AssertQ("SearchContainer"));
            // The trimmed text replaces only SearchedText in a copy of the current filter. A null
            // value becomes an empty string.
            searchField.RegisterValueChangedCallback(evt =>
                controller.CurrentFilter = controller.CurrentFilter.CopyWith(f => f.SearchedText = evt.newValue?.Trim() ?? string.Empty));
            filtersButton = root.AssertQ<Button>("FiltersButton");
            filtersButton.Clicked(controller.ShowFilterPanel);

            var content = root.AssertQ("Content");
            resultsHeader = content.AssertQ<Label>("ResultsHeader");
            results = content.AssertQ("Results");
            noResults = content.AssertQ("NoResults");
            searching = content.AssertQ("Searching");
            moreCharacters = content.AssertQ("MoreCharacters");
            error = content.AssertQ("Error");
            tryAgain = error.AssertQ<Button>("TryAgainButton");
            tryAgain.Clicked(controller.Reload);

            var scrollView = root.AssertQ<ScrollView>("ScrollView");
            // The scroller's value change covers scrolling by the user. The geometry change covers
            // new tiles or resizing, which can put the bottom in view with no scroll at all.
            scrollView.verticalScroller.valueChanged += _ => OnScroll(scrollView);
            scrollView.RegisterCallback<GeometryChangedEvent>(_ => OnScroll(scrollView));
            new BackToBeginningButton(root.AssertQ<Button>("BackToTop"), scrollView);

            // Clears any tiles left in the template before the first load.
            results.Clear();
            // The stored user filter is pushed to the controller and shown in the bar and field
            // before Reload, so the first search already uses it.
            if (initialFilter != null)
            {
                controller.CurrentFilter = initialFilter;
                ApplyFiltersFromPanel(initialFilter);
            }
            controller.Reload();
        }

        public void SetTags(IReadOnlyList<RouteTagGroupData> tagGroups)
        {
            // Wraps each route tag group in a FilterTagGroup for the bar, which starts from the
            // controller's current filter.
            filterBar.Init(tagGroups.Select(x => new FilterTagGroup(x)).ToList(), controller.CurrentFilter);
            ReScan();
        }

        /// <summary>
        /// Shows the filter chosen on the filter panel in the bar and the search field.
        /// </summary>
        public void ApplyFiltersFromPanel(RouteFilterData filter)
        {
            filterBar.UpdateFilter(filter);
            // A filter with no text empties the search field rather than leaving old text.
            searchField.Text = filter.SearchedText ?? string.Empty;
        }

        public void OnLoadingStart() => UpdateContentState(ContentState.Searching);

        public void OnMoreCharacters() => UpdateContentState(ContentState.MoreCharacters);

        public void OnLoadError() => UpdateContentState(ContentState.Error);

        /// <summary>
        /// Incremental loads append the tiles past those already shown; others replace them.
        /// </summary>
        public void TilesLoaded(List<BaseTileViewModel> models, bool incremental, int? totalCount = null, string headerTitle = null)
        {
            // Models is the full list loaded so far. Starting at the number of tiles already shown
            // adds only the new page: with 48 tiles shown and 96 models, indexes 48 to 95 are
            // added.
            if (incremental)
            {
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
                // The server's header title wins over the count. With no title and a total of 120,
                // the header reads "120"; with neither, it is hidden.
                resultsHeader.SetTextOrHide(headerTitle ?? totalCount?.ToString());
                UpdateContentState(ContentState.ResultsReady);
            }
            // The tiles have changed, so the screen is rescanned after every kind of load.
            ReScan();
        }

        private void AddTile(BaseTileViewModel model)
        {
            try
            {
                var tile = UitkTileAssets.CreateFromViewModel(model, TileSizeType.Small);
                tile.SetGridMargins();
                // Only route tiles take this action. Other model types keep their own click
                // behaviour even in selection mode.
                if (controller.WorkoutSelectionId != null && model is RouteTileViewModel route)
                {
                    tile.ClickAction = () => controller.SetRouteForWorkout(route.RouteId);
                }
                results.Add(tile.Root);
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to create tile for model {Model}", model?.GetType());
            }
        }

        private void UpdateContentState(ContentState state)
        {
            // Load callbacks can arrive before LoadViews has looked up the elements; the state
            // change is then dropped.
            if (results == null)
            {
                return;
            }
            results.SetDisplay(state is ContentState.ResultsReady);
            // Even in the results state, the header only shows when SetTextOrHide gave it text.
            resultsHeader.SetDisplay(state is ContentState.ResultsReady && !string.IsNullOrEmpty(resultsHeader.text));
            noResults.SetDisplay(state is ContentState.NoResults);
            searching.SetDisplay(state is ContentState.Searching);
            moreCharacters.SetDisplay(state is ContentState.MoreCharacters);
            error.SetDisplay(state is ContentState.Error);
        }

        protected override void SetUpNavigation(UitkNavigation navigationToSet)
        {
            // Focus starts in the search field. The content menu's right edge leads to the first
            // of search field, filter bar, results or try-again that can take it.
            navigationToSet.Default = searchField.Root;
            statusBar.NestedNavigation(navigationToSet, default, searchField.Root, contentMenu, default);
            contentMenu.NestedNavigation(navigationToSet, default, default, default,
                UitkNavigationExtensions.OneOf(searchField.Root, filterBar.Root, results, tryAgain));
            searchField.Root.Navigation(navigationToSet).Up(statusBar).Down(filterBar.Root, results, tryAgain)
                .Left(contentMenu).Right(filtersButton);
            filtersButton.Navigation(navigationToSet).Up(statusBar).Down(filterBar.Root, results, tryAgain)
                .Left(searchField.Root);
            filterBar.NestedNavigation(navigationToSet, searchField.Root, UitkNavigationExtensions.OneOf(results, tryAgain), contentMenu);

            // Tiles are made focusable here and linked to one another. At the edges of the grid,
            // focus leaves to the content menu on the left and to the filter bar or search field
            // above.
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
