/*
 * Lists of plans and tags go straight to the BFF client. One plan's detail goes through an
 * in-memory cache keyed by the plan id as a string and filled by
 * TrainingPlanDetailCacheItemProvider. Register and leave call the client first, then drop the
 * cached detail, announce the change and wrap the returned buttons data.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Caliburn.Micro;
using Sydenor.Backend.Cache;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.TrainingPlan.Cache;
using Sydenor.Backend.TrainingPlan.Messages;
using Sydenor.Backend.TrainingPlan.Model;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.TrainingPlan
{
    /// <summary>
    /// Training plans from the BFF. Details are cached for an hour; joining or leaving a plan drops
    /// its detail and tells the content providers through TrainingPlanUpdatedMessage.
    /// </summary>
    public class TrainingPlanManager : ITrainingPlanManager
    {
        private static readonly TimeSpan DetailValidityTime = TimeSpan.FromHours(1);

        private readonly IBffTrainingPlansClient client;
        private readonly ISydenorCache<TrainingPlanDetailContractData> detailCache;

        public TrainingPlanManager(IBffTrainingPlansClient client, ICurrentDateTimeProvider dateTimeProvider,
            ISydenorCacheBuilderFactory cacheBuilderFactory, IFeatureFlagManager featureFlagManager)
        {
            // A null client fails at construction rather than on the first request.
            this.client = client ?? throw new ArgumentNullException(nameof(client));
            // Items expire after DetailValidityTime, have no size limit and are not persisted, so
            // each start of the app fetches details afresh.
            detailCache = cacheBuilderFactory
                .GetStringCacheBuilder<TrainingPlanDetailContractData>("training_plan_detail_cache",
                    setup => new TrainingPlanDetailCacheItemProvider(client, dateTimeProvider, setup))
                .WithDefaultItemTimeValidity(DetailValidityTime)
                .WithoutSizeLimitation()
                .WithoutPersisting()
                .Build();
        }

        public Task<List<TrainingPlanContractData>> GetTrainingPlansAsync(CancellationToken ct = default) =>
            client.GetTrainingPlansAsync(null, ct);

        public Task<List<TrainingPlanContractData>> GetTrainingPlansAsync(string tags, CancellationToken ct = default) =>
            client.GetTrainingPlansAsync(string.IsNullOrEmpty(tags) ? null : tags, ct);

        public Task<List<TagsContractData>> GetTrainingPlanTagsAsync(CancellationToken ct = default) =>
            client.GetTrainingPlanTagsAsync(ct);

        public async Task<TrainingPlanDetailViewModel> GetTrainingPlanDetailAsync(int trainingPlanId, CancellationToken ct = default)
        {
            // Plan 42 is looked up under "42".
            var data = await detailCache.GetAsync(trainingPlanId.ToString(), ct).ConfigureAwait(false);
            // A missing detail gives null, not an empty view model.
            return data == null ? null : new TrainingPlanDetailViewModel(data);
        }

        public async Task<TrainingPlanButtonsViewModel> RegisterAsync(int trainingPlanId, CancellationToken ct = default) =>
            await UpdatedAsync(trainingPlanId, await client.RegisterAsync(trainingPlanId, ct).ConfigureAwait(false)).ConfigureAwait(false);

        public async Task<TrainingPlanButtonsViewModel> LeaveAsync(int trainingPlanId, CancellationToken ct = default) =>
            await UpdatedAsync(trainingPlanId, await client.LeaveAsync(trainingPlanId, ct).ConfigureAwait(false)).ConfigureAwait(false);

        private async Task<TrainingPlanButtonsViewModel> UpdatedAsync(int trainingPlanId,
            ArApp.Bff.Model.Content.Response.TrainingPlan.TrainingPlanButtonsViewModelContractData data)
        {
            // The detail is invalidated before publishing, so listeners that reload it on the
            // message get it from the client, not from the stale entry.
            await detailCache.InvalidateAsync(trainingPlanId.ToString()).ConfigureAwait(false);
            IoC.Get<IEventAggregator>()?.PublishOnBackgroundThread(new TrainingPlanUpdatedMessage(trainingPlanId));
            return new TrainingPlanButtonsViewModel(data);
        }
    }
}
