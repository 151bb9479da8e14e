/*
 * Runs workout searches for WorkoutSearchScreen and loads the tag groups for its filter bar once
 * at start. Each change of CurrentFilter calls Reload. Reload cancels the running load and fetches
 * the first page; TryLoadMore fetches the next page at an offset equal to the tiles held. The
 * shared cts field marks a load in flight, and each load clears it on exit only while it is still
 * the current one. All screen calls happen after switching back to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Search;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Search;
using Sydenor.UI.Common.Search;
using PeldaRia.Utils.Threading;
using UnityEngine;

namespace Sydenor.UI.UIToolkit.Search.WorkoutSearch
{
  /// <summary>
  /// Loads workout search results page by page for the current filter; a new filter cancels the
  /// load in flight.
  /// </summary>
  public class WorkoutSearchController : UitkScreenController
  {
    /// <summary>
    /// Page size. A page that comes back with fewer items than this ends paging.
    /// </summary>
    private const int LoadLimit = 48;

    private WorkoutSearchScreen screen;
    private IWorkoutManager workoutManager;
    private List<BaseTileViewModel> loadedTiles = new();
    private bool canLoadMore;
    private CancellationTokenSource cts;
    private WorkoutFilterData currentFilter = WorkoutFilterData.DefaultState;

    public WorkoutFilterData CurrentFilter
    {
      get => currentFilter;
      set
      {
        // Assigning an equal filter does not start another search.
        if (value == currentFilter) return;
        currentFilter = value;
        Reload();
      }
    }

    protected override void Awake()
    {
      base.Awake();
      screen = GetComponent<WorkoutSearchScreen>();
      workoutManager = IoC.Get<IWorkoutManager>();
    }

    private void Start() => LoadTagsAsync().AsyncCall();

    public void ApplySearchOptions(ISearchFilterData filter)
    {
      if (filter is not WorkoutFilterData workoutFilter)
        throw new ArgumentException("Workout search accept only WorkoutFilterData");
      CurrentFilter = workoutFilter;
    }

    public void Reload()
    {
      // Cancelling first makes a result from the older filter get dropped when it arrives.
      cts?.Cancel();
      cts = new CancellationTokenSource();
      var search = CurrentFilter.SearchedText?.Length ?? 0;
      // One or two characters of text show a hint and no search; empty text or three or more
      // characters do search.
      if (search > 0 && search < 3)
      {
        screen.OnMoreCharacters();
        return;
      }
      screen.OnLoadingStart();
      LoadAsync(0, cts.Token).AsyncCall();
    }

    public void TryLoadMore()
    {
      // A non-null cts means a load is running, so scroll events cannot start overlapping page
      // loads.
      if (cts != null || !canLoadMore) return;
      cts = new CancellationTokenSource();
      LoadAsync(loadedTiles.Count, cts.Token).AsyncCall();
    }

    private async Task LoadTagsAsync()
    {
      var tags = await workoutManager.GetTagsAsync();
      await Awaitable.MainThreadAsync();
      if (screen == null || tags == null) return;
      screen.SetTags(tags.Select(t => new FilterTagGroup(t)).ToList());
    }

    private async Task LoadAsync(int offset, CancellationToken ct)
    {
      try
      {
        var result = await workoutManager.SearchAsync(new SearchQuery(CurrentFilter, offset, LoadLimit), ct);
        await Awaitable.MainThreadAsync();
        // Checked after the return to the main thread, so a load superseded during the wait never
        // touches the screen.
        if (ct.IsCancellationRequested || screen == null) return;
        if (result?.Items == null)
        {
          if (offset == 0) screen.OnLoadError();
          return;
        }
        var tiles = result.Items.OfType<BaseTileViewModel>().ToList();
        // Offset 0 replaces the list; a later page appends to it.
        if (offset == 0) loadedTiles = tiles;
        else loadedTiles.AddRange(tiles);
        // A full page of 48 means more may follow; a page of 30 stops further TryLoadMore calls.
        canLoadMore = tiles.Count >= LoadLimit;
        screen.TilesLoaded(loadedTiles, offset > 0, result.TotalCount, result.ResultsHeaderTitle);
      }
      catch (OperationCanceledException)
      {
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error during workout search load");
        // Errors on later pages are only logged, so the tiles already shown stay up.
        if (screen != null && offset == 0) screen.OnLoadError();
      }
      finally
      {
        // Clears cts only when it still belongs to this load, so a newer load's source is left in
        // place.
        if (cts != null && cts.Token == ct)
          cts = null;
      }
    }
  }
}
