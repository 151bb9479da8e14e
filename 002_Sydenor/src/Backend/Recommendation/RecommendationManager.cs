/*
 * Fetches "ride next" recommendations for a route and reports the user's interactions with
 * recommended items to the recommendation API. The recommendation fetch lets client errors reach
 * the caller. The two interaction reporters catch every exception, log it with the item and
 * recommendation ids, and return false, so a reporting failure never interrupts the UI flow.
 * RecommendationUtils builds the item id strings for routes and workouts.
 */
using Sydenor.Backend.Common.Enums;
using NLog;
using PeldaRia.Logging;
using ArApp.Bff.Client;
using System;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Recommendation.Model;
using Sydenor.Backend.Utils;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Recommendation
{
    public class RecommendationManager : EventAggregatorSubscriber
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly IBffRecommendationClient recommendationClient;

        public RecommendationManager(IBffRecommendationClient recommendationClient)
            : base(null, true)
        {
            // The client is not null-checked, so a null client fails only at the first call.
            this.recommendationClient = recommendationClient;
        }

        public async Task<RideNextRecommendationViewModel> GetRideNextRecommendationAsync(int routeId,
            CancellationToken ct = default)
        {
            // Exceptions from the client are not caught here.
            RideNextRecommendationContractData data =
                await recommendationClient.GetRideNextRecommendationAsync(routeId, ct);

            return new RideNextRecommendationViewModel(data);
        }

        public async Task<bool> AddDetailViewInteraction(string itemId,
            string recommendationId = null, TimeSpan? duration = null, DateTime? time = null,
            CancellationToken ct = default)
        {
            try
            {
                await this.recommendationClient.SetDetailViewAsync(
                    itemId: itemId, 
                    recommendationId: recommendationId,
                    durationSeconds: (int?) duration?.TotalSeconds,
                    timestamp: time?.ToUnixTimestamp(),
                    ct: ct);

                // True means the client call completed without throwing.
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Recommendation interaction error! Method: {Method}, Item: {Item}, Recomm: {Recomm}, Err: {Err}",
                    nameof(AddDetailViewInteraction), itemId, recommendationId, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The portion is passed through unchanged, with no range check here.
        /// </summary>
        public async Task<bool> AddViewPortionInteraction(string itemId, double portion, string sessionId, 
            string recommendationId = null, DateTime? time = null, 
            CancellationToken ct = default)
        {
            try
            {
                await this.recommendationClient.SetViewPortAsync(
                    itemId: itemId,
                    viewPort: portion,
                    sessionId: sessionId,
                    recommendationId: recommendationId,
                    timestamp: time?.ToUnixTimestamp(),
                    ct: ct);

                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, "Recommendation interaction error! Method: {Method}, Item: {Item}, Recomm: {Recomm}, Err: {Err}", 
                    nameof(AddViewPortionInteraction), itemId, recommendationId, ex.Message);
                return false;
            }
        }
    }

    public static class RecommendationUtils
    {
        /// <summary>
        /// Joins a type prefix and the number with a hyphen, so 42 with Route gives "route-42".
        /// Entity types other than Route and Workout throw ArgumentOutOfRangeException.
        /// </summary>
        public static string GetRecombeeItemId(this int itemId, EntityType entityType)
        {
            return entityType switch
            {
                EntityType.Route => string.Join("-", "route", itemId),
                EntityType.Workout => string.Join("-", "workout", itemId),
                _ => throw new ArgumentOutOfRangeException(nameof(entityType))
            };
        }
    }
}
