/*
 * Caches recommended workout lists per scenario and also offers uncached calls for "next
 * workouts". Requests go through the shared request manager on the ServiceRequests queue, and only
 * the Workouts list of each response is returned.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Recommendation.Api;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Recommendation.Cache
{
    public class RecommendedWorkoutsCacheItemProvider : BaseRecommendationsCacheItemProvider<WorkoutOverviewData>
    {
        public RecommendedWorkoutsCacheItemProvider(
            HttpRequestManager requestManager, 
            ICurrentDateTimeProvider currentDateTimeProvider, 
            SydenorCacheSetup setup) : base(requestManager, currentDateTimeProvider, setup)
        {
        }

        protected override async Task<List<WorkoutOverviewData>> ResolveOperation(SydenorCacheStringKey id, CancellationToken ct)
        {
            // The key's Key is the scenario, and the count is
            // RecommendationConstants.DefaultCount, the same count the route provider uses.
            return await GetRecommendedWorkoutsAsync(id.Key, RecommendationConstants.DefaultCount, ct);
        }

        /// <summary>
        /// Can be called directly with any limit; a direct call is not stored in the cache and does
        /// not raise OnCacheChanged.
        /// </summary>
        public async Task<List<WorkoutOverviewData>> GetRecommendedWorkoutsAsync(
            string scenario,
            int limit,
            CancellationToken ct)
        {
            var operation = new RecommendedWorkoutsApiGatewayOperation(scenario, limit, ct);
            var workouts = await operation.SendAsync(requestManager, QueueId.ServiceRequests);
        
            return workouts.Workouts;
        }
    
        /// <summary>
        /// The operation's constructor rejects a null or empty recommendationId with
        /// ArgumentNullException, so nothing is sent in that case.
        /// </summary>
        public async Task<List<WorkoutOverviewData>> GetNextWorkoutsAsync(
            string recommendationId,
            int limit,
            CancellationToken ct)
        {
            var operation = new RecommendNextWorkoutsApiGatewayOperation(recommendationId, limit, ct);
            var workouts = await operation.SendAsync(requestManager, QueueId.ServiceRequests);
        
            return workouts.Workouts;
        }
    }
}
