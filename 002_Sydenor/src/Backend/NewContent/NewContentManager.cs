/*
 * Loads the newest items of each content kind from the content client and converts the contracts
 * into app models. Five kinds share Convert, which maps each contract one to one. Avatar parts
 * take a second lookup step instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Challenge.Models;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.NewContent.Model;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.NewContent
{
    /// <summary>
    /// The newest content of each kind from the content service; avatar parts come as ids and are
    /// resolved through the avatar manager (ids it does not know are left out).
    /// </summary>
    public class NewContentManager : INewContentManager
    {
        private readonly IBffContentClient client;
        private readonly IUserAvatarManager userAvatarManager;

        public NewContentManager(IBffContentClient client, IUserAvatarManager userAvatarManager)
        {
            // Only the client is checked for null; the avatar manager is used only by
            // GetNewAvatarPartContentAsync.
            this.client = client ?? throw new ArgumentNullException(nameof(client));
            this.userAvatarManager = userAvatarManager;
        }

        public async Task<NewContentItems<RouteOverview>> GetNewRouteContentAsync(int? limit = null, CancellationToken ct = default) =>
            Convert(await client.GetNewRoutesAsync(limit, ct), r => new RouteOverview(r));

        public async Task<NewContentItems<WorkoutOverview>> GetNewWorkoutContentAsync(int? limit = null, CancellationToken ct = default) =>
            Convert(await client.GetNewWorkoutsAsync(limit, ct), w => new WorkoutOverview(w));

        public async Task<NewContentItems<ChallengeItem>> GetChallengeContentAsync(int? limit = null, CancellationToken ct = default) =>
            Convert(await client.GetNewChallengesAsync(limit, ct), c => new ChallengeItem(c));

        public async Task<NewContentItems<EventOverview>> GetNewEventContentAsync(int? limit = null, CancellationToken ct = default) =>
            Convert(await client.GetNewEventsAsync(limit, ct), e => new EventOverview(e));

        /// <summary>
        /// Training plans are passed through as their contract type.
        /// </summary>
        public async Task<NewContentItems<TrainingPlanContractData>> GetNewTrainingPlanContentAsync(int? limit = null, CancellationToken ct = default) =>
            Convert(await client.GetNewTrainingPlansAsync(limit, ct), p => p);

        public async Task<NewContentItems<AvatarPartItem>> GetNewAvatarPartContentAsync(int? limit = null, CancellationToken ct = default)
        {
            var data = await client.GetNewAvatarPartIdsAsync(limit, ct);
            // All lookups run concurrently, and Task.WhenAll returns results in id order; if one
            // lookup fails, the whole call fails.
            var parts = await Task.WhenAll((data?.Items ?? new List<string>()).Select(id => userAvatarManager.GetAvatarPartItemById(id)));
            // TotalCount is the server's figure and is not reduced for dropped ids, so Items can
            // hold fewer entries than it. With no data, this gives an empty list and 0.
            return new NewContentItems<AvatarPartItem>(parts.Where(p => p != null).ToList(), data?.TotalCount ?? 0);
        }

        /// <summary>
        /// Unlike the avatar path, null data or null Items give a null Items list. TotalCount falls
        /// back to 0 only when data itself is null.
        /// </summary>
        private static NewContentItems<T> Convert<TContract, T>(NewContentContractData<TContract> data, Func<TContract, T> convert) =>
            new NewContentItems<T>(data?.Items?.Select(convert).ToList(), data?.TotalCount ?? 0);
    }
}
