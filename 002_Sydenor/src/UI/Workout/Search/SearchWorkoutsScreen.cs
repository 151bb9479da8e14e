/*
 * Builds and lays out the workout search screen. It holds the search bar, the filter button with a
 * separator, the filter chip bar, a heading shown for initial content, and a no-results message
 * with a link that widens the search to all public workouts. User input goes to
 * SearchWorkoutsController, which rewrites the address and reloads, then calls Populate here with
 * the result. LayoutChildren stacks the views below the status bar, and UpdateNavigation wires
 * directional focus between them, starting on the filter button.
 */
using System;
using System.Linq;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Search;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Workout.Search;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.Collections;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Search;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;


namespace Sydenor.UI.Workout.Search
{
    public class SearchWorkoutsScreen : BaseCollectionDetailScreen
    {
        private SearchWorkoutsController Controller => controller as SearchWorkoutsController;

        /// <summary>
        /// The Controller cast depends on the component created here.
        /// </summary>
        protected override BaseCollectionDetailController CreateController() => this.AddComponent<SearchWorkoutsController>();

        private SearchBarView searchBarView;
        private SimpleButton filterButton;
        private UIView filterButtonSeparator;
        private WorkoutFilterBarView filterBar;
        private UILabel initialLabel;
        private UILabel noResultsLabel;
        private SimpleButton tryAllPublic;

        protected override void Initialize()
        {
            // The handlers below read Controller when they subscribe, so the controller has to
            // exist by this point.
            base.Initialize();

            searchBarView = UIRect.Create<SearchBarView>(ContentTransform, nameof(searchBarView));
            // The search bar waits one second after typing stops before raising ValueChanged, so a
            // reload does not start on every keystroke.
            searchBarView.DelayedUpdate = TimeSpan.FromSeconds(1);
            searchBarView.ValueChanged += Controller.OnSearchTextChanged;
            searchBarView.FieldPlaceholder = I18n.Get(Loc.SearchWorkoutsInputFieldDefault);

            filterButton = ButtonFactory.Design3.Create(ContentTransform, nameof(filterButton), ButtonStyles.Selectable.On, 
                I18n.Get(Loc.SearchFiltersButton), 
                Resources.Load<Sprite>("Images/Design3/MainScreen/Search/icon-filter"), true, Controller.ShowFilterPanel);
            
            filterButtonSeparator = UIRect.Create<UIView>(ContentTransform, nameof(filterButtonSeparator));
            filterButtonSeparator.Width = 1;
            filterButtonSeparator.Height = 72;
            filterButtonSeparator.BackgroundColor = Colors.Design3.NonContextual.ElectricIndigo.Default;
            
            filterBar = UIRect.Create<WorkoutFilterBarView>(ContentTransform, nameof(filterBar));
            // Chip changes go straight to ApplySearchOptions, which ignores a filter equal to the
            // current one.
            filterBar.FilterChanged += Controller.ApplySearchOptions;

            
            initialLabel = LabelFactory.Design3.Create(ContentTransform, nameof(initialLabel), LabelStyles.Uppercase24, Colors.Design3.Text.Default, I18n.Get(Loc.SearchWorkoutsScreenCollections));
            noResultsLabel = LabelFactory.Design3.Create(ContentTransform, nameof(noResultsLabel), 
                LabelStyles.Text24Bold.With(null, null, null, TextAnchor.UpperCenter), Colors.Design3.Text.Subtle, I18n.Get(Loc.SearchWorkoutsNoResults));
            // The no-results label and its link stay hidden until a load returns an empty result.
            noResultsLabel.Active = false;
            tryAllPublic = ButtonFactory.Design3.Create(ContentTransform, nameof(tryAllPublic),
                ButtonStyles.TextLinkButton.With(
                    labelStyle: LabelStyles.Text24ExtraBold.With(null, null, fontStyle: TMPro.FontStyles.UpperCase)),
                I18n.Get(Loc.SearchWorkoutsTryNonOfficial), null, true, Controller.SearchAllPublic);
            tryAllPublic.Active = false;
        }

        protected override void OnAddressChanged()
        {
            base.OnAddressChanged();
            // Only SearchWorkoutsScreen addresses are accepted; any other address throws before
            // the loader is initialised.
            if (Address is not { ScreenType: ScreenType.SearchWorkoutsScreen })
            {
                throw new Exception($"Address {Address} is not IScreenAddress of type {ScreenType.SearchWorkoutsScreen}");
            }

            controller.InitLoader(Address);
        }

        public void Populate(SearchWorkoutsContainer container, bool loadedMore)
        {
            base.Populate(container, loadedMore);
            // The chips are rebuilt only on a fresh load. Load-more pages keep the bar as it is,
            // so the chip state is not reset while scrolling. This call passes false, while
            // UpdateSearchFilterFromPanel passes true.
            if (!loadedMore)
            {
                filterBar.Set(container.SearchMetaData.Tags.Select(x => new FilterTagGroup(x)).ToList(), Controller.CurrentFilter, false);
            }
            initialLabel.Active = container.SearchMetaData.InitialContent;
            UpdateNoResultsLabel(container);
            
            // These flags defer the layout pass and the navigation rebuild.
            NeedsLayoutChildren = true;   
            NeedsNavigationUpdate = true;
        }

        public override void ShowLoading()
        {
            // All three message views are hidden, so no stale text shows during a reload.
            base.ShowLoading();
            initialLabel.Active = false;
            noResultsLabel.Active = false;
            tryAllPublic.Active = false;
        }

        public override void OnLoadingError()
        {
            // Only the heading is hidden here; the no-results views keep their current state.
            base.OnLoadingError();
            initialLabel.Active = false;
        }

        public void UpdateSearchFilterFromPanel(WorkoutFilterData filter)
        {
            filterBar.Set(Controller.MetaData.Tags.Select(x => new FilterTagGroup(x)).ToList(), filter, true);
        }

        private void UpdateNoResultsLabel(SearchWorkoutsContainer container)
        {
            // A non-empty result hides both views without a new layout pass.
            if (container.Containers.Count > 0)
            {
                noResultsLabel.Active = false;
                tryAllPublic.Active = false;
            }
            else
            {
                noResultsLabel.Active = true;
                
                // Once the search already covers all public workouts, there is no wider search to
                // offer, so the link stays hidden and the plain no-results text is shown.
                if (Controller.CurrentFilter.AllPublic)
                {
                    noResultsLabel.Text = I18n.Get(Loc.SearchWorkoutsNoResults);
                    tryAllPublic.Active = false;
                }
                else
                {
                    noResultsLabel.Text = I18n.Get(Loc.SearchWorkoutsNoResultsTryNonOfficial);
                    tryAllPublic.Active = true;
                }
                
                // Layout runs at once so that the changed label text is measured and positioned
                // now.
                LayoutChildren();
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The views form a vertical stack: the search bar under the status bar, the filter row
            // 32 below it, then the heading 80 below the filter bar, or the grid 72 below it when
            // there is no heading.
            searchBarView.Width = HorizontalSpace;
            searchBarView.Left = LeftMargin;
            searchBarView.Top = statusBarView.Bottom;
            
            // Filters
            filterButton.Left = LeftMargin;
            filterButton.Top = searchBarView.Bottom + 32;
            
            filterButtonSeparator.Left = filterButton.Right + 40;
            filterButtonSeparator.Top = filterButton.Top;
            
            filterBar.SetPreferredHeight();
            filterBar.Top = filterButton.Top;
            filterBar.Left = filterButtonSeparator.Right + 40;
            // The right edge of the bar lines up with LeftMargin + HorizontalSpace. For example,
            // with LeftMargin 100, HorizontalSpace 1600 and Left 400, the width is 1300 and the
            // bar ends at 1700.
            filterBar.Width = HorizontalSpace - filterBar.Left + LeftMargin;
            
            // Content
            initialLabel.TrimSize();
            initialLabel.Top = filterBar.Bottom + 80;
            initialLabel.Left = LeftMargin;
            
            gridView.Top = initialLabel.Active ? initialLabel.Bottom + 40 : filterBar.Bottom + 72;

            noResultsLabel.TrimSize(HorizontalSpace);
            noResultsLabel.CenterX = gridView.CenterX;
            // The no-results label sits at the grid top, in the space the empty grid would fill.
            noResultsLabel.Top = gridView.Top;
            
            tryAllPublic.CenterX = noResultsLabel.CenterX;
            tryAllPublic.Top = noResultsLabel.Bottom + 16;
            
            // The scroll content ends at the grid bottom; the no-results label and its link are
            // not counted.
            scrollView.Content.Height = gridView.Bottom;
        }

        public override void UpdateNavigation()
        {
            // Navigation is skipped when it is absent or disabled. Otherwise it is rebuilt from
            // scratch on every call.
            if (navigation == null || !navigation.enabled) return;
            navigation.Clear();

            var contentMenuNodes = ContentMenuView.GetBorderNodes(navigation);
            var statusBarNodes = statusBarView.GetBorderNodes(navigation);
            var searchBarNodes = searchBarView.GetBorderNodes(navigation);
            
            var button = navigation.Add(filterButton.ButtonComponent);
            var filterBarNodes = filterBar.GetBorderNodes(navigation);
            var tmpRetryButton = navigation.Add(ErrorViewRetryButton);
            // The no-results link joins navigation only while it is visible; both temporary nodes
            // are null-checked below.
            var tmpNoResultsButton = navigation.Add(tryAllPublic.Active ? tryAllPublic.ButtonComponent : null);
            
            ContentMenuView.Navigation(navigation, statusBarNodes.Left, button, filterBarNodes.LeftList);
            statusBarView.Navigation(navigation, new(null, null, null, null, null, null, searchBarView.RectTransform, ContentMenuView.RectTransform));
            searchBarView.Navigation(navigation, new(top: statusBarNodes.Left, bottom: button, left: contentMenuNodes.border));
            button.Left(contentMenuNodes.border).Right(filterBar.RectTransform).Up(searchBarNodes.Left);
            // Moving down from the filter button goes to the retry or no-results button when one
            // exists, and otherwise to the grid when it is visible.
            if (tmpRetryButton != null) button.Down(tmpRetryButton);
            if (tmpNoResultsButton != null) button.Down(tmpNoResultsButton);
            else if(gridView.Active) button.Down(gridView.RectTransform);
            // The chip bar's down target is the retry button, falling back to the no-results link.
            filterBar.Navigation(navigation, button, searchBarView.RectTransform, tmpRetryButton ?? tmpNoResultsButton, gridView.RectTransform);

            if (gridView.Active)
            {
                gridView.Navigation(navigation, new(null, null, null, null, filterBar.RectTransform, null, null, ContentMenuView.RectTransform));
            }
            tmpRetryButton?.Left(contentMenuNodes.border).Up(button);
            tmpNoResultsButton?.Left(contentMenuNodes.border).Up(button);
            
            // Focus starts on the filter button.
            navigation.Default = button;
            navigation.UpdateTopology();
        }
    }
}
