/*
 * Resolves a challenge's task list for an in-memory cache keyed by challenge id. It fetches the
 * challenge detail, loads the workout and route overviews that its segments reference
 * concurrently, and turns each matched segment into a tile view model in segment order.
 * ResolveAsync wraps a fresh result through Add. Refresh and Update build the item from the old
 * one and stamp LastUpdated and LastUsed with the current time from the injected provider. Add
 * takes lifetime and validity from the cache setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Challenge.Cache {
    public class ChallengeTaskCacheItemProvider : BaseCacheItemNotPersistedItemProvider<SydenorCacheStringKey, List<IContentData>> {
        private readonly IChallengeManager challengeManager;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;
        private readonly IWorkoutManager workoutManager;
        private readonly Route.IRouteManager routeManager;

        public ChallengeTaskCacheItemProvider(ICurrentDateTimeProvider currentDateTimeProvider,
            IChallengeManager challengeManager, IWorkoutManager workoutManager, Route.IRouteManager routeManager,
            SydenorCacheSetup setup)
            : base(setup) {
            // All four dependencies are required, so a null fails here at construction rather than
            // during the first resolve.
            this.challengeManager = challengeManager ?? throw new ArgumentNullException(nameof(challengeManager));
            this.currentDateTimeProvider = currentDateTimeProvider ?? throw new ArgumentNullException(nameof(currentDateTimeProvider));
            this.workoutManager = workoutManager ?? throw new ArgumentNullException(nameof(workoutManager));
            this.routeManager = routeManager ?? throw new ArgumentNullException(nameof(routeManager));
        }

        /// <summary>
        /// Each call fetches the content again and passes it to Add. The returned item therefore
        /// gets one shared timestamp for creation, update and use, plus the default lifetime and
        /// validity.
        /// </summary>
        public override async Task<ISydenorCacheItem<SydenorCacheStringKey, List<IContentData>>> ResolveAsync(SydenorCacheStringKey id, CancellationToken ct)
        {
            var challengeTask = await ResolveInternalAsync(id, ct);
            return Add(id, challengeTask);
        }

        /// <summary>
        /// Re-fetches by the item's Id. The new item is built from the old item and the fresh list,
        /// then LastUpdated and LastUsed are both set to the same now value.
        /// </summary>
        public override async Task<ISydenorCacheItem<SydenorCacheStringKey, List<IContentData>>> Refresh(ISydenorCacheItem<SydenorCacheStringKey, List<IContentData>> item, CancellationToken ct)
        {
            var challengeTask = await ResolveInternalAsync(item.Id, ct);
            var now = currentDateTimeProvider.GetNow();
            return new BasicCacheItem<SydenorCacheStringKey, List<IContentData>>(item, challengeTask)
            {
                LastUpdated = now,
                LastUsed = now
            };
        }

        /// <summary>
        /// No fetch happens here; the caller supplies the new list and only the two timestamps are
        /// refreshed.
        /// </summary>
        public override ISydenorCacheItem<SydenorCacheStringKey, List<IContentData>> Update(List<IContentData> newValue, ISydenorCacheItem<SydenorCacheStringKey> oldCacheItem)
        {
            var now = currentDateTimeProvider.GetNow();
            return new BasicCacheItem<SydenorCacheStringKey, List<IContentData>>(oldCacheItem, newValue)
            {
                LastUpdated = now,
                LastUsed = now
            };
        }

        public override ISydenorCacheItem<SydenorCacheStringKey, List<IContentData>> Add(SydenorCacheStringKey id, List<IContentData> newValue, ApiOperationResponseMetadata apiMetadata = null)
        {
            var now = currentDateTimeProvider.GetNow();
            var item = new SydenorCacheItemSettings<SydenorCacheStringKey>
            {
                Id = id,
                CreatedAt = now,
                LastUpdated = now,
                LastUsed = now,
                LifeTime = CacheSetup.DefaultItemLifeTime,
                ValidityTime = CacheSetup.DefaultItemValidityTime
            };
            return new BasicCacheItem<SydenorCacheStringKey, List<IContentData>>(item, newValue);
        }
        
        /// <summary>
        /// Throws ArgumentException when the challenge detail comes back null.
        /// </summary>
        private async Task<List<IContentData>> ResolveInternalAsync(SydenorCacheStringKey id, CancellationToken ct)
        {
            var challenge = await challengeManager.GetChallengeDetailAsync(id.Key);
            if (challenge == null) {
                throw new ArgumentException($"The challenge with id [{id}] was not found.", nameof(id));
            }
            
            // Segments are split by type into two id lists. A segment of any other type lands in
            // neither list and produces no tile.
            var workoutIds = challenge.ChallengeSegments.Where(s => s.SegmentType == ChallengeSegmentType.Workout).Select(s => s.WorkoutId).ToList();
            var routeIds = challenge.ChallengeSegments.Where(s => s.SegmentType == ChallengeSegmentType.Route).Select(s => s.RouteId).ToList();
            var tasks = new List<Task>();
            // A fetch starts only when its id list is non-empty, so a challenge with only route
            // segments never calls the workout manager.
            var workoutTask = workoutIds.Any() ? workoutManager.GetWorkoutsAsync(workoutIds, ct) : null;
            if (workoutTask != null) {
                tasks.Add(workoutTask);
            }

            var routeTask = routeIds.Any() ? routeManager.GetRouteOverviewsAsync(routeIds, ct) : null;
            if (routeTask != null) {
                tasks.Add(routeTask);
            }
            
            // Awaiting both together lets the workout and route fetches overlap instead of running
            // one after the other.
            await Task.WhenAll(tasks);
            
            if (tasks.Any(t => t.Status == TaskStatus.Faulted || t.IsCanceled)) {
                throw new Exception($"Failed to get tasks for challenge {id}", tasks.First(t => t.Status == TaskStatus.Faulted || t.IsCanceled).Exception);
            }

            // The overviews are indexed by Id so each segment can be matched directly. A null
            // result counts as empty, and two overviews with the same Id make Dictionary.Add
            // throw.
            var workoutDictionary = new Dictionary<int, WorkoutOverview>();
            if (workoutTask != null) {
                foreach (var workout in workoutTask.Result ?? Enumerable.Empty<WorkoutOverview>()) {
                    workoutDictionary.Add(workout.Id, workout);
                }
            }

            var routeDictionary = new Dictionary<int, RouteOverview>();
            if (routeTask != null) {
                foreach (var route in routeTask.Result ?? Enumerable.Empty<RouteOverview>()) {
                    routeDictionary.Add(route.Id, route);
                }
            }

            var challengeTask = new List<IContentData>();
            // Looping over the segments rather than the fetched results keeps tile order equal to
            // segment order, and a segment whose id was not returned is skipped. For example,
            // segments [workout 5, route 9, workout 7] where only 5 and 9 come back yield two
            // tiles: workout 5, then route 9.
            foreach (var challengeSegment in challenge.ChallengeSegments) {
                if (challengeSegment.SegmentType == ChallengeSegmentType.Workout && workoutDictionary.TryGetValue(challengeSegment.WorkoutId, out var workout)) {
                    // The segment's Finished flag is carried into the tile so the view can show
                    // completion per segment.
                    challengeTask.Add(new WorkoutTileViewModel(new WorkoutViewModel(workout, null, challengeSegment.Finished)));
                }

                if (challengeSegment.SegmentType == ChallengeSegmentType.Route && routeDictionary.TryGetValue(challengeSegment.RouteId, out var route)) {
                    challengeTask.Add(new RouteTileViewModel(route, challengeSegment.Finished));
                }
            }

            return challengeTask;
        }
    }
}
