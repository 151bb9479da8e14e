/*
 * Drives the training plan search screen. It loads the tag categories once on start, keeps at most
 * one selected tag per category and reloads the plan list whenever a selection changes. Network
 * calls run on a background thread, and results are applied on the main thread only if the request
 * was not cancelled and the screen still exists. Filter panels are pushed as separate screens and
 * report back through a callback into ApplyFilter, which starts a reload and refreshes the
 * category chips on the screen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using PeldaRia.Utils.Threading;
using Sydenor.Backend.TrainingPlan;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.UI.Common.ScreenSystem;
using UnityEngine;

namespace Sydenor.UI.UIToolkit.Search.RouteSearch
{
    public class TrainingPlansScreenController : UitkScreenController
    {
        /// <summary>
        /// Maps a category slug to its selected tag slug; a category with no selection has no
        /// entry.
        /// </summary>
        private readonly Dictionary<string, string> selectedTags = new Dictionary<string, string>();
        /// <summary>
        /// Cancelled and replaced by each Reload, so a slower earlier request cannot overwrite
        /// newer results.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// Null until LoadTagsAsync completes; ShowFilterPanel and ApplyFilter both read it.
        /// </summary>
        private List<TagsContractData> filterTagCategories;
        /// <summary>
        /// Threshold for LoadMoreAsync: a page holding at least this many tiles is taken to mean
        /// more may follow.
        /// </summary>
        private const int LoadLimit = 48;
        private TrainingPlansScreen screen;
        private List<Sydenor.Backend.ContentProvider.Model.BaseTileViewModel> loadedTiles;
        private bool canLoadMore;
        private ITrainingPlanManager tpManager;

        public void Reload()
        {
            // The old token is cancelled before the new one is created and handed to LoadAsync.
            cts?.Cancel();
            cts = new CancellationTokenSource();
            screen.OnLoadingStart();
            LoadAsync(cts.Token).AsyncCall();
        }

        public void TryLoadMore()
        {
            if (!canLoadMore)
            {
                return;
            }
            // Cleared before the load starts, so repeated calls while it runs start nothing more.
            canLoadMore = false;
            cts = new CancellationTokenSource();
            LoadMoreAsync(cts.Token).AsyncCall();
        }

        protected override void Awake()
        {
            base.Awake();
            // Unity runs Awake before Start, so screen and tpManager are set before LoadTagsAsync
            // uses them.
            screen = GetComponent<TrainingPlansScreen>();
            tpManager = IoC.Get<ITrainingPlanManager>();
        }

        private void Start()
        {
            LoadTagsAsync().AsyncCall();
        }

        private async System.Threading.Tasks.Task LoadTagsAsync()
        {
            await Awaitable.BackgroundThreadAsync();
            // The default token never cancels, so this request always runs to the end; the null
            // check below covers a screen that closed meanwhile.
            var tagCategories = await tpManager.GetTrainingPlanTagsAsync(default(CancellationToken));
            await Awaitable.MainThreadAsync();
            // Unity's == reports a destroyed component as null, so nothing is applied to a closed
            // screen.
            if (screen == null) return;
            filterTagCategories = tagCategories;
            screen.SetTags(tagCategories);
        }

        private async System.Threading.Tasks.Task LoadAsync(CancellationToken ct)
        {
            try
            {
                await Awaitable.BackgroundThreadAsync();
                // Example: the selections level=beginner and goal=endurance become
                // "beginner,endurance", in dictionary enumeration order. No selection gives an
                // empty string.
                var tags = selectedTags.Values.Where(x => x != null).ToList();
                var tagsStr = string.Join(",", tags);
                var result = await tpManager.GetTrainingPlansAsync(tagsStr, ct);
                await Awaitable.MainThreadAsync();
                // Either a newer Reload cancelled this token or the screen was destroyed; in both
                // cases the result is dropped.
                if (ct.IsCancellationRequested || screen == null)
                {
                    return;
                }
                if (result == null)
                {
                    screen.OnLoadError();
                    return;
                }
                // Null entries are skipped. Each plan is wrapped in a TrainingPlanViewModel inside
                // a tile view model, and the new list replaces any earlier tiles.
                loadedTiles = result.Where(x => x != null).Select(x => (Sydenor.Backend.ContentProvider.Model.BaseTileViewModel)new TrainingPlanTileViewModel(new TrainingPlanViewModel(x, null))).ToList();
                canLoadMore = false;
                screen.TilesLoaded(loadedTiles, false);
            }
            catch (System.OperationCanceledException)
            {
                // canceled
            }
            catch (System.Exception e)
            {
                // Other failures are logged and reported as a load error if the screen still
                // exists.
                Log.Error(e, "Error during training plan search load");
                if (screen != null)
                {
                    screen.OnLoadError();
                }
            }
        }

        private async System.Threading.Tasks.Task LoadMoreAsync(CancellationToken ct)
        {
            if (!canLoadMore)
            {
                return;
            }
            try
            {
                await Awaitable.BackgroundThreadAsync();
                var tags = selectedTags.Values.Where(x => x != null).ToList();
                var tagsStr = string.Join(",", tags);
                var result = await tpManager.GetTrainingPlansAsync(tagsStr, ct);
                await Awaitable.MainThreadAsync();
                if (ct.IsCancellationRequested || screen == null || result.Count == 0)
                {
                    return;
                }
                // The new tiles are appended to the existing list, and the whole list goes to the
                // screen with the flag set to true, whereas a full load passes false.
                var oldTiles = result.Where(x => x != null).Select(x => (Sydenor.Backend.ContentProvider.Model.BaseTileViewModel)new TrainingPlanTileViewModel(new TrainingPlanViewModel(x, null))).ToList();
                loadedTiles.AddRange(oldTiles);
                // Example: 48 new tiles give true, 30 give false.
                canLoadMore = oldTiles.Count >= LoadLimit;
                screen.TilesLoaded(loadedTiles, true);
            }
            catch (System.Exception e)
            {
                // Failures here are only logged; the screen is not told.
                Log.Error(e, "Error during training plans load more");
            }
        }

        public void ShowFilterPanel(string categorySlug)
        {
            // The category is null if the tags have not loaded or no category has this slug.
            // selected is null when the category has no choice.
            var category = filterTagCategories?.FirstOrDefault(g => g.Slug == categorySlug);
            var selected = selectedTags.TryGetValue(categorySlug, out var s) ? s : null;
            // This local shadows the screen field: it is the new filter panel, not the search
            // screen.
            var screen = UitkScreensManager.Instance.InstantiateScreen<TrainingPlansFilterScreen>();
            // The callback captures categorySlug, so whatever the panel returns is stored under
            // this category.
            screen.Init(category, selected, selected => ApplyFilter(categorySlug, selected));
            Screens.Push(screen);
        }

        private void ApplyFilter(string categorySlug, string slug)
        {
            // Choosing the tag that is already selected returns here and skips the reload.
            if (selectedTags.TryGetValue(categorySlug, out var current) && current == slug)
            {
                return;
            }
            // A null slug clears the selection for this category.
            if (slug == null)
            {
                selectedTags.Remove(categorySlug);
            }
            else
            {
                selectedTags[categorySlug] = slug;
            }
            Reload();
            // Relies on filterTagCategories already being loaded. It builds one entry per
            // category, in loaded order. The label is the selected tag's name, or the category
            // name when nothing is selected or the slug is not among its tags. Example: a category
            // "level" whose selected tag is named "Beginner" gives ("level", true, "Beginner").
            var orderedGroups = filterTagCategories.Select(x =>
            {
                var key = x.Slug;
                var hasSelection = selectedTags.TryGetValue(key, out var selectedSlug);
                string selectedName = hasSelection ? x.Tags.FirstOrDefault(t => t.Slug == selectedSlug)?.Name : null;
                return (key: key, hasSelection, selectedName: selectedName ?? x.Name);
            }).ToList();
            screen.ApplyFiltersFromPanel(orderedGroups);
        }
    }
}
