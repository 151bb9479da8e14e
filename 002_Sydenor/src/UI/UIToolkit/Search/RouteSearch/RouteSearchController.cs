/*
 * Turns the current RouteFilterData into paged route searches on IRouteManager and hands the tiles
 * to RouteSearchScreen. Each search runs on a background thread, and the screen is updated only
 * after switching back to the main thread. Reload starts a fresh first page, and LoadMoreAsync
 * appends further pages of LoadLimit items. Both loads share cts: Reload cancels and replaces it,
 * each load clears it in finally only if it still holds that load's token, and TryLoadMore runs
 * only while it is null. Filter changes from the filters panel or from ApplySearchOptions go
 * through the CurrentFilter setter into Reload.
 */
using Sydenor.Backend.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.Search.Model;
using Sydenor.Backend.Search;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.Workout.Command;
using PeldaRia.Utils.Threading;
using UnityEngine;
using Screens = Sydenor.UI.Common.ScreenSystem.Screens;

namespace Sydenor.UI.UIToolkit.Search.RouteSearch
{
  public class RouteSearchController : UitkScreenController
  {
    private RouteSearchScreen screen;
    private List<BaseTileViewModel> loadedTiles;
    /// <summary>
    /// Set only after a page comes back with at least LoadLimit items. It gates both TryLoadMore
    /// and LoadMoreAsync.
    /// </summary>
    private bool canLoadMore;
    
    private const int LoadLimit = 48;

    private RouteFilterData currentFilter = RouteFilterData.DefaultState;

    /// <summary>
    /// Starts non-null, so TryLoadMore does nothing until a first load has finished and cleared it.
    /// </summary>
    private CancellationTokenSource cts = new();
    private IRouteManager routeManager;
    
    public string WorkoutSelectionId { get; set; }

    public RouteFilterData CurrentFilter
    {
      get => currentFilter;
      set
      {
        // An equal filter skips the reload, so assigning the same filter again sends no new query.
        if (value == currentFilter)  return;
        
        currentFilter = value;
        Reload();
      }
    }

    public void Reload()
    {
      // Cancelling first makes any running first-page or load-more request drop its result when it
      // resumes on the main thread.
      cts?.Cancel();
      cts = new CancellationTokenSource();
      // One or two characters of search text show a prompt instead of querying: "ab" (length 2)
      // stops here, while "" or "abc" loads. The previous request is still cancelled in that case.
      var search = CurrentFilter.SearchedText.Length;
      if (search > 0 && search < 3)
      {
        screen.OnMoreCharacters();
        return;
      }
      screen.OnLoadingStart();
      LoadAsync(cts.Token).AsyncCall();
    }

    public void TryLoadMore()
    {
      // A non-null cts means a request is still running, so load-more requests never overlap each
      // other or a first-page load.
      if (cts != null || !canLoadMore)
        return;
      cts = new CancellationTokenSource();
      LoadMoreAsync(cts.Token).AsyncCall();
    }

    public void SetRouteForWorkout(int routeId)
    {
      if (WorkoutSelectionId == null)
      {
        Log.Error("Cannot set route for workout, no workout selection id provided.");
        return;
      }
      
      UIController.Instance.AppCommandDispatcher.Dispatch(new SelectRouteForWorkoutCommand(WorkoutSelectionId, routeId));
    }

    protected override void Awake()
    {
      base.Awake();

      screen = GetComponent<RouteSearchScreen>();
      routeManager = IoC.Get<IRouteManager>();
    }

    private void Start()
    {
      LoadTagsAsync().AsyncCall();
    }

    public void ShowFilterPanel()
    {
      ShowFilterPanelAsync().AsyncCall();
    }

    private async Task LoadTagsAsync()
    {
      await Awaitable.BackgroundThreadAsync();
      var tags = await routeManager.GetRouteSearchFilters();
      
      await Awaitable.MainThreadAsync();

      if (screen == null)
        return;
      
      screen.SetTags(tags);
    }

    private async Task LoadAsync(CancellationToken ct)
    {
      try
      {
        var query = new SearchQuery(CurrentFilter, new RequestPagination
        {
          Offset = 0,
          Limit = LoadLimit,
        });

        await Awaitable.BackgroundThreadAsync();

        var result = await routeManager.SearchAsync(query, WorkoutSelectionId != null, ct);

        await Awaitable.MainThreadAsync();

        // A cancelled request returns quietly here because a newer Reload owns the screen and cts.
        if (ct.IsCancellationRequested || screen == null)
          return;

        if (result?.Items == null)
        {
          screen.OnLoadError();
          return;
        }

        loadedTiles = result.Items.OfType<BaseTileViewModel>().ToList();
        // Only a full first page allows paging: 48 items with a TotalCount enable load-more, while
        // 30 items do not.
        canLoadMore = result.TotalCount.HasValue && loadedTiles.Count >= LoadLimit;

        screen.TilesLoaded(loadedTiles, false, result.TotalCount, result.ResultsHeaderTitle);
      }
      catch (OperationCanceledException)
      {
        // silence
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error during route search load");
        if (screen != null)
          screen.OnLoadError();
      }
      finally
      {
        // Clearing cts also runs after cancellation, but only when cts still belongs to this
        // request.
        if (cts != null && cts.Token == ct)
          cts = null;
      }
    }

    private async Task LoadMoreAsync(CancellationToken ct)
    {
      if (!canLoadMore)
        return;

      try
      {
        await Awaitable.BackgroundThreadAsync();

        // The offset continues from what is already shown: 48 after one full page, 96 after two.
        var query = new SearchQuery(CurrentFilter, new RequestPagination
        {
          Offset = loadedTiles.Count,
          Limit = LoadLimit,
        });

        var result = await routeManager.SearchAsync(query, false, ct);

        await Awaitable.MainThreadAsync();

        // A null result is dropped here without showing an error, unlike in the first-page load.
        if (ct.IsCancellationRequested || screen == null || result?.Items == null)
          return;

        var newTiles = result.Items.OfType<BaseTileViewModel>().ToList();
        loadedTiles.AddRange(newTiles);
        // Paging stops once a page comes back short; for example, 20 new tiles after 48 end the
        // list at 68.
        canLoadMore = newTiles.Count >= LoadLimit;

        screen.TilesLoaded(loadedTiles, true);
      }
      catch (Exception ex)
      {
        // Every exception, including cancellation, is only logged here.
        Log.Error(ex, "Error during route search load more");
      }
      finally
      {
        if (cts != null && cts.Token == ct)
          cts = null;
      }
    }

    private async Task ShowFilterPanelAsync()
    {
      await Awaitable.BackgroundThreadAsync();
      // The filters are fetched again each time the panel opens, rather than reused from
      // LoadTagsAsync.
      var tags = await routeManager.GetRouteSearchFilters();

      await Awaitable.MainThreadAsync();

      if (screen == null)
        return;

      var filterScreen = UitkScreensManager.Instance.InstantiateScreen<RouteSearchFiltersScreen>();

      filterScreen.Init(CurrentFilter, tags);
      filterScreen.FilterApplied += OnPanelApply;
      Screens.Push(filterScreen);
    }

    private void OnPanelApply(RouteFilterData filter)
    {
      if (filter == CurrentFilter)
        return;

      // The screen's own filter controls are updated first, and the CurrentFilter setter then
      // triggers Reload.
      screen.ApplyFiltersFromPanel(filter);
      ApplySearchOptions(filter);
    }

    public void ApplySearchOptions(ISearchFilterData filter)
    {
      if (filter is not RouteFilterData routeFilter)
        throw new ArgumentException("Route search accept only RouteFilterData");
      
      if (routeFilter == CurrentFilter)
        return;

      CurrentFilter = routeFilter;
    }
  }
}
