/*
 * Supplies the fetch step for a cache provider whose base receives the current time provider and
 * the cache setup. ResolveInternal parses the string cache key as an integer training plan id and
 * loads that plan's details from the training plans client.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider.Advanced;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.TrainingPlan.Cache
{
    public class TrainingPlanDetailCacheItemProvider : BaseBffDetailCacheItemProvider<TrainingPlanDetailContractData>
    {
        private readonly IBffTrainingPlansClient tpClient;


        public TrainingPlanDetailCacheItemProvider(IBffTrainingPlansClient tpClient,
            ICurrentDateTimeProvider currentDateTimeProvider, SydenorCacheSetup setup) : base(currentDateTimeProvider,
            setup)
        {
            // A missing client fails at construction instead of at the first resolve.
            this.tpClient = tpClient ?? throw new ArgumentNullException(nameof(tpClient));
        }

        protected override async Task<TrainingPlanDetailContractData> ResolveInternal(SydenorCacheStringKey id,
            CancellationToken ct)
        {
            // A key of "42" requests plan 42. A non-numeric key such as "abc" throws
            // InvalidOperationException before any request is made.
            var trainingPlanId =
                int.TryParse(id.Key, out var trainingId) ? trainingId : throw new InvalidOperationException($"Invalid training plan id: {id.Key}");

            // ConfigureAwait(false) lets the continuation run without the captured context.
            return await tpClient.GetTrainingPlanDetailAsync(trainingPlanId, ct).ConfigureAwait(false);
        }
    }
}
