/*
 * Controls the workout search screen. It turns the search text, filter chips, filter overlay panel
 * and the "all public" link into a new WorkoutFilterData, writes that filter into the screen
 * address and reloads through the loader. The filter is not stored separately: CurrentFilter
 * parses it from screenAddress on every read, so the address holds the live filter. Loaded results
 * come back through Populate, which fills the grid and the screen. Paging goes through
 * RequestLoadMore.
 */
using System.Linq;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Search;
using Sydenor.Backend.ContentProvider.LoadMore;
using Sydenor.Backend.Search;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Workout.Search;
using Sydenor.UI.Common.Content.ContainerViews.Collections;
using Sydenor.UI.Workout.Search.FilterPanel;
using PeldaRia.UI;
using IScreenAddress = Sydenor.Backend.ContentProvider.IScreenAddress;
using ScreenType = Sydenor.Backend.ContentProvider.ScreenType;


namespace Sydenor.UI.Workout.Search
{
    public class SearchWorkoutsController : BaseCollectionDetailController
    {
        /// <summary>
        /// Both casts yield null when screen or data is of another type.
        /// </summary>
        private SearchWorkoutsScreen Screen => screen as SearchWorkoutsScreen;
        private SearchWorkoutsContainer Data => data as SearchWorkoutsContainer;

        public SearchWorkoutsMetaData MetaData => Data.SearchMetaData;
        /// <summary>
        /// The filter is parsed fresh from the address on every access, so SearchAllPublic parses
        /// it once per property it reads.
        /// </summary>
        public WorkoutFilterData CurrentFilter => WorkoutFilterData.FromAddress(screenAddress);

        protected override void Populate(ICompositeContentContainer container, bool loadedMore)
        {
            // The container is stored as data so that RequestLoadMore and MetaData see the latest
            // response. A container of the wrong type only logs an error and leaves the grid
            // unchanged.
            if (container is SearchWorkoutsContainer _container)
            {
                data = _container;
                // Only ITileContainer children reach the grid; any other child container is
                // dropped.
                GridDataSource.Data = _container.Containers.OfType<ITileContainer>().ToList();
                GridDataSource.TileStyle = _container.SearchMetaData.TileStyle;
                Screen.Populate(_container, loadedMore);
            }
            else
            {
                log.Error($"Container loaded for {GetType()} has wrong type {container.GetType()}, should be {typeof(SearchWorkoutsContainer)}");
            }
        }

        public override void RequestLoadMore(int offset, int count)
        {
            // When the last response carried a recommendation id, paging continues by that token
            // and the offset is ignored. Otherwise it pages by range, for example offset 20 and
            // count 10.
            if (!data.CanLoadMore) return;

            if (!string.IsNullOrEmpty(data.RecommendationId))
            {
                loader.LoadMore(new TokenLoadMoreContext(data.RecommendationId, count));
            }
            else
            {
                loader.LoadMore(new RangeLoadMoreContext(offset, count));
            }
        }

        public void ShowFilterPanel()
        {
            // The overlay screen is pushed first and configured afterwards. If the pushed screen
            // is of another type, only an error is logged.
            var pushedScreen = UIController.Instance.ScreensController.Push(new BasicScreenAddress(ScreenType.SearchWorkoutsFilterScreen));
            if (pushedScreen is WorkoutFilterOverlayScreen filterScreen)
            {
                // The duration range offered by the panel is fixed at 1 to 180 minutes, and the
                // tags come from the latest search metadata.
                filterScreen.SetFilterData(CurrentFilter, new WorkoutFilterSetup { Tags = Data.SearchMetaData.Tags, DurationRange = (1, 180) });
                filterScreen.OnFilterChanged = OnPanelApply;
            }
            else
            {
                log.Error($"Expected {nameof(WorkoutFilterOverlayScreen)} but got {pushedScreen.GetType().Name}");
            }
        }

        public void OnSearchTextChanged(string text)
        {
            var filter = CurrentFilter;
            // Text that has not changed is ignored, so a debounced repeat from the search bar does
            // not trigger a reload.
            if (text == filter.SearchedText) return;
            // Every other part of the current filter is copied, so only the search text changes.
            var newFilter = new WorkoutFilterData(filter.Duration.min, filter.Duration.max, text, filter.SelectedTags, filter.AllPublic);
            ApplySearchOptions(newFilter);
        }
        
        public void SearchAllPublic()
        {
            // Same copy as above, but with AllPublic forced to true. The no-results link calls
            // this.
            var newFilter = new WorkoutFilterData(CurrentFilter.Duration.min, CurrentFilter.Duration.max, CurrentFilter.SearchedText, CurrentFilter.SelectedTags, true);
            ApplySearchOptions(newFilter);
        }
        
        private void OnPanelApply(WorkoutFilterData filter)
        {
            // A filter from the panel that equals the current one does nothing. Otherwise the chip
            // bar is synced first, because this change did not come from the bar itself.
            if (filter == CurrentFilter) return;
            Screen.UpdateSearchFilterFromPanel(filter);
            ApplySearchOptions(filter);
        }
        
        public void ApplySearchOptions(ISearchFilterData filter)
        {
            // This is the single entry point for filter changes. An equal filter returns early
            // with no reload. The address is updated before loader.Init, so the loader and later
            // CurrentFilter reads see the new filter.
            if (filter is not WorkoutFilterData searchOptions) throw new System.ArgumentException("Workout search accept only WorkoutFilterData");
            if (searchOptions == CurrentFilter) return;
            screenAddress = searchOptions.UpdateAddress(screenAddress);
            screen.ShowLoading();
            loader.Init(screenAddress);
        }
    }
}
