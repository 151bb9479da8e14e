/*
 * Builds the route search screen: a search bar, a filter button with a separator, a route filter
 * bar, an initial-content label and a no-results label above the shared results grid. User input
 * goes to the controller created in CreateController, which Initialize already relies on. The
 * controller calls back into Populate and UpdateSearchFilterFromPanel. LayoutChildren stacks the
 * views top to bottom, and UpdateNavigation rebuilds the focus graph that links them with the
 * content menu, status bar, grid and error retry button.
 */
using Sydenor.Backend.Translation;
using System.Linq;
using MPCommon.Messages;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Route.Content.Container;
using Sydenor.Backend.Route.Content.Container.Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.Collections;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Search;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.ContentMenu;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.UI.Route.Search
{
    public class SearchRoutesScreen : BaseCollectionDetailScreen
    {
        SearchBarView searchBarView;
        SimpleButton filterButton;
        UIView filterButtonSeparator;
        RouteFilterBarView filterBar;
        UILabel initialLabel;
        UILabel noResultsLabel;
        
        private SearchRoutesController Controller => controller as SearchRoutesController;

        protected override bool UpdateMenuOnAddressChange => true;

        protected override BaseCollectionDetailController CreateController() => AddComponent<SearchRoutesController>();

        protected override void Initialize()
        {
            base.Initialize();
            searchBarView = UIRect.Create<SearchBarView>(ContentTransform, "searchBarView");
            // Edits reach OnSearchTextChanged through this one-second DelayedUpdate; the
            // controller ignores text equal to the current filter's text.
            searchBarView.DelayedUpdate = System.TimeSpan.FromSeconds(1);
            searchBarView.ValueChanged += Controller.OnSearchTextChanged;
            searchBarView.FieldPlaceholder = I18n.Get("SearchHomeTabInputFieldDefault");
            
            filterButton = ButtonFactory.Design3.Create(ContentTransform,
                "filterButton",
                ButtonStyles.Selectable.On,
                I18n.Get("SearchFiltersButton"),
                Resources.Load<Sprite>("Images/Design3/MainScreen/Search/icon-filter"),
                true, Controller.ShowFilterPanel);

            
            filterButtonSeparator = UIRect.Create<UIView>(ContentTransform, "filterButtonSeparator");
            filterButtonSeparator.Width = 1;
            filterButtonSeparator.Height = 72;
            filterButtonSeparator.BackgroundColor = Colors.Design3.NonContextual.ElectricIndigo.Default;

            filterBar = UIRect.Create<RouteFilterBarView>(ContentTransform, "filterBar");
            // Bar toggles go straight to ApplySearchOptions, which reloads only when the filter
            // differs.
            filterBar.FilterChanged += Controller.ApplySearchOptions;
            // The bar hands this value to its distance/ascended group when it populates.
            filterBar.UnitSystem = Controller.UnitSystem;

            initialLabel = LabelFactory.Design3.Create(ContentTransform, "initialLabel", LabelStyles.Uppercase24, Colors.Design3.Text.Default, "");
            noResultsLabel = LabelFactory.Design3.Create(ContentTransform, "noResultsLabel", LabelStyles.Text24Bold.With(null, null, null, TextAnchor.UpperCenter, null), Colors.Design3.Text.Subtle, I18n.Get("SearchRoutesNoResults"));
            // Hidden until Populate finds no containers.
            noResultsLabel.Active = false;
        }

        protected override void OnAddressChanged()
        {
            base.OnAddressChanged();
            // Set filter state in controller
            if (Address is not IScreenAddress route || route.ScreenType != ScreenType.SearchRoutesScreen)
            {
                throw new System.Exception($"Address {Address} is not IScreenAddress of type {ScreenType.SearchRoutesScreen}");
            }

            controller.InitLoader(Address);
        }

        public void Populate(SearchRoutesContainer container, bool loadedMore)
        {
            base.Populate(container, loadedMore);
            // Tag groups and selection are rebuilt only on a fresh load; appended pages leave the
            // bar as it is.
            if (!loadedMore)
            {
                filterBar.Set(container.SearchMetaData.Tags.Select(x => new FilterTagGroup(x)).ToList(), Controller.CurrentFilter);
            }
            initialLabel.Active = container.SearchMetaData.InitialContent;
            UpdateNoResultsLabel(container);
            NeedsLayoutChildren = true;
            NeedsNavigationUpdate = true;
        }

        public override void ShowLoading()
        {
            base.ShowLoading();
            // Both labels stay hidden while loading; Populate sets them again once results arrive.
            initialLabel.Active = false;
            noResultsLabel.Active = false;
        }

        public override void OnLoadingError()
        {
            base.OnLoadingError();
            initialLabel.Active = false;
        }

        public void UpdateSearchFilterFromPanel(RouteFilterData filter)
        {
            // Rebuilds the groups from the controller's metadata with the submitted filter, so the
            // bar's selection matches the panel.
            filterBar.Set(Controller.MetaData.Tags.Select(x => new FilterTagGroup(x)).ToList(), filter, true);
        }

        private void UpdateNoResultsLabel(SearchRoutesContainer container)
        {
            // Checked against the container just received, on fresh and appended loads alike.
            noResultsLabel.Active = container.Containers.Count <= 0;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The search bar spans the content width under the status bar. The filter row sits 32
            // below it, with the separator 40 right of the button and the bar 40 right of the
            // separator.
            searchBarView.Width = HorizontalSpace;
            searchBarView.Left = LeftMargin;
            searchBarView.Top = statusBarView.Bottom;

            filterButton.Left = LeftMargin;
            filterButton.Top = searchBarView.Bottom + 32;

            filterButtonSeparator.Left = filterButton.Right + 40;
            filterButtonSeparator.Top = filterButton.Top; 

            filterBar.SetPreferredHeight();
            filterBar.Top = filterButton.Top;
            filterBar.Left = filterButtonSeparator.Right + 40;
            // Stretches the bar to the content's right edge: with HorizontalSpace 1600, LeftMargin
            // 100 and Left 500, Width is 1200 and the right edge lands at 1700, which is
            // LeftMargin plus HorizontalSpace.
            filterBar.Width = HorizontalSpace - filterBar.Left + LeftMargin;


            initialLabel.TrimSize();
            initialLabel.Top = filterBar.Bottom + 80;
            initialLabel.Left = LeftMargin;

            // The grid goes 40 below the initial label when that label shows, otherwise 72 below
            // the filter bar; the no-results label then takes the grid's top and centre.
            gridView.Top = initialLabel.Active ? initialLabel.Bottom + 40 : filterBar.Bottom + 72;

            noResultsLabel.TrimSize(HorizontalSpace);
            noResultsLabel.CenterX = gridView.CenterX;
            noResultsLabel.Top = gridView.Top;

            // The scroll content ends at the grid's bottom, so this must come after the grid is
            // placed.
            scrollView.Content.Height = gridView.Bottom;
        }

        public override void UpdateNavigation()
        {
            if (navigation == null || !navigation.enabled)
            {
                return;
            }
            // The graph is rebuilt from scratch each time, so every link must be made again here.
            navigation.Clear();
            var contentMenuNodes = ContentMenuView.GetBorderNodes(navigation);

            var statusBarNodes = statusBarView.GetBorderNodes(navigation);
            var searchBarNodes = searchBarView.GetBorderNodes(navigation);

            var filterButtonNode = navigation.Add(filterButton.ButtonComponent);

            var filterBarNodes = filterBar.GetBorderNodes(navigation);

            var errorRetryButtonNode = navigation.Add(ErrorViewRetryButton);

            // Filter button and filter views are special case and setting their left ends to content navigation, not side menu

            // Content menu links
            ContentMenuView.Navigation(navigation,
                statusBarNodes.Left, // status
                filterButtonNode, // filter button
                filterBarNodes.LeftList // filter bar
                );

            // Status bar links
            statusBarView.Navigation(navigation, new Node.NavBox(null, null, null, null, null, null, searchBarView.RectTransform, ContentMenuView.RectTransform));

            // Search bar links
            searchBarView.Navigation(navigation, new Node.NavBox(statusBarNodes.Left, null, filterButtonNode, contentMenuNodes.Item1));

            filterButtonNode
                .Left(contentMenuNodes.Item1) // left edge of filter button is not row's beginning
                .Right(filterBar.RectTransform)
                .Up(searchBarNodes.Left);
            // Down from the filter button goes to the retry button when there is one, otherwise to
            // the grid if it is active; with neither, the button has no down link.
            if (errorRetryButtonNode != null)
            {
                filterButtonNode.Down(errorRetryButtonNode);
            }
            else if (gridView.Active)
            {
                filterButtonNode.Down(gridView.RectTransform);
            }

            // The bar receives the filter button, search bar, retry node and grid to link its own
            // items to.
            filterBar.Navigation(navigation, filterButtonNode,
                searchBarView.RectTransform,
                errorRetryButtonNode,
                gridView.RectTransform);

            if (gridView.Active)
            {
                gridView.Navigation(navigation, new Node.NavBox(null, null, null, null, filterBar.RectTransform, null, null, ContentMenuView.RectTransform));
            }
            // When present, the retry button leads left to the content menu and up to the filter
            // button.
            errorRetryButtonNode?.Left(contentMenuNodes.Item1).Up(filterButtonNode);

            // Focus starts on the filter button.
            navigation.Default = filterButtonNode;
            navigation.UpdateTopology();
        }

        protected override void ContentMenuSetup(ContentMenuView menu)
        {
            // Exact type comparison: only a plain SearchRoutesScreenAddress gets the main content
            // menu, and any subclass uses the base setup.
            if (Address.GetType() == typeof(SearchRoutesScreenAddress))
            {
                ContentMenuView.MainContentMenuSetup(menu);
            }
            else
            {
                base.ContentMenuSetup(menu);
            }
        }
    }
}
