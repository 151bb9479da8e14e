/*
 * Drives the route search screen: it takes loaded containers into the grid, pages in further
 * results, and turns search text, filter bar and filter panel changes into reloads. Filter state
 * is kept only in screenAddress. CurrentFilter decodes it on each read, and ApplySearchOptions
 * writes a new filter back into the address before restarting the loader. When the address is a
 * workout-selection address, tile clicks are rerouted to select a route for that workout.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Content.Container;
using Sydenor.Backend.Route.Content.Container.Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Search;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Content.ContainerViews.Collections;
using Sydenor.UI.Common.Content.SwimLane;
using Sydenor.UI.Workout.Command;
using UnityEngine;
using PeldaRia.Utils;
using Sydenor.UI.Route.Search.FilterPanel;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.LoadMore;
using PeldaRia.UI;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Route.Search
{
    public class SearchRoutesController : BaseCollectionDetailController
    {
        public UnitSystem UnitSystem { get; private set; }

        private SearchRoutesScreen RouteSearchScreen => screen as SearchRoutesScreen;

        private SearchRoutesContainer Data => data as SearchRoutesContainer;

        public SearchRoutesMetaData MetaData => Data.SearchMetaData;

        public RouteFilterData CurrentFilter => RouteFilterData.FromAddress(screenAddress);

        /// <summary>
        /// Passed to the filter panel as DistanceRange, spanning 0 to 100000.
        /// </summary>
        private static readonly (int, int) FilterDistanceRange = (0, 100 * 1000);
            
        /// <summary>
        /// Five rising values passed to the panel as AscendedSliderValues.
        /// </summary>
        private static readonly float[] FilterAscendedSliderMapping = { 0f, 150f, 500f, 1500f, 3000f };

        protected override void Awake()
        {
            base.Awake();
            UnitSystem = IoC.Get<IUserProfileManager>().GetUser().UnitSystem;
        }

        protected override void Populate(ICompositeContentContainer container, bool loadedMore)
        {
            // Any other container is logged and ignored, leaving the previous data and grid
            // untouched.
            if (container is not SearchRoutesContainer labelContainer)
            {
                log.Error("Container loaded for {Type} has wrong type {ContainerType}! It should be {CorrectType}.", GetType(), container.GetType(), typeof(RecommendableCompositeContainer));
                return;
            }

            if (screenAddress is SelectRouteForWorkoutScreenAddress routeAddress)
            {
                // Set before Data is assigned below, and only in workout-selection mode; the
                // workout id is captured from the address at this call.
                GridDataSource.OnTileCreate = tileContainer =>
                {
                    tileContainer.HandleTileClick = addr => OnSelectedForWorkout(addr, routeAddress.WorkoutId);
                };
            }

            // Later reads of CanLoadMore, RecommendationId and SearchMetaData come from this
            // latest container.
            this.data = labelContainer;
            GridDataSource.Data = labelContainer.Containers.OfType<ITileContainer>().ToList();
            RouteSearchScreen.Populate(labelContainer, loadedMore);
        }

        public override void RequestLoadMore(int offset, int count)
        {
            if (data == null || !data.CanLoadMore)
            {
                return;
            }

            // A recommendation id switches paging to a token context for count more items;
            // otherwise an offset range is requested, e.g. offset 40 and count 20 for the next
            // twenty items.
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
            // Without a loaded container there is no metadata to set up the panel, so nothing is
            // pushed.
            if (data == null)
            {
                return;
            }

            var screen = UIController.Instance.ScreensController.Push(new BasicScreenAddress(ScreenType.RouteSearchFilterScreen));

            if (screen is not RouteFilterOverlayScreen filterScreen)
            {
                log.Error("Expected RouteFilterOverlayScreen but got " + screen.GetType().Name);
                return;
            }

            filterScreen.SetFilterData(CurrentFilter, new RouteFilterSetup
            {
                Tags = Data.SearchMetaData?.Tags ?? Array.Empty<RouteTagGroupData>(),
                DistanceRange = FilterDistanceRange,
                AscendedSliderValues = FilterAscendedSliderMapping
            });
            // Reads the panel's data at submit time, so the user's edits are applied rather than
            // the values passed above.
            filterScreen.FilterSubmitted = () => OnPanelApply(filterScreen.FilterData);
        }

        public void OnSearchTextChanged(string text)
        {
            var filter = CurrentFilter;
            if (text == filter.SearchedText)
            {
                // To avoid unnecessary actions
                return;
            }
            // Only the text changes; the other four fields are copied from the current filter.
            var newFilter = new RouteFilterData(filter.Distance, filter.Ascended, text, filter.SelectedTags, filter.Countries);
            ApplySearchOptions(newFilter);
        }

        private void OnPanelApply(RouteFilterData filter)
        {
            // This early check also keeps the filter bar from being rebuilt when the panel returns
            // the same filter.
            if (filter == CurrentFilter)
            {
                // No change
                return;
            }
            RouteSearchScreen.UpdateSearchFilterFromPanel(filter);
            ApplySearchOptions(filter);
        }

        /// <summary>
        /// Applies specified filter without any additional work
        /// </summary>
        public void ApplySearchOptions(ISearchFilterData filter)
        {
            var curFilter = CurrentFilter;
            // The cast requires a RouteFilterData; any other ISearchFilterData throws
            // InvalidCastException.
            if ((RouteFilterData)filter == curFilter)
            {
                // To avoid unnecessary actions
                return;
            }
            // Order matters: the address is rewritten first so CurrentFilter already reflects the
            // new filter. Loading is shown next, and then the loader restarts from the new
            // address.
            screenAddress = ((RouteFilterData)filter).UpdateAddress(screenAddress);
            screen.ShowLoading();
            loader.Init(screenAddress);
        }

        /// <summary>
        /// Returns false without acting when there is no address or it lacks an int route-id
        /// parameter. Otherwise it dispatches the selection with the workout id as a string and
        /// pops this screen.
        /// </summary>
        private static bool OnSelectedForWorkout(IAddressable addr, int workoutId) 
        {
            if (addr == null)
            {
                return false;
            }
            if (!addr.TryGetParameter<int>("route-id", out var routeId))
            {
                return false;
            }
            UIController.Instance.AppCommandDispatcher.Dispatch(new SelectRouteForWorkoutCommand(workoutId.ToString(), routeId));
            UIController.Instance.ScreensController.Pop();
            return true;
        }
    }
}
