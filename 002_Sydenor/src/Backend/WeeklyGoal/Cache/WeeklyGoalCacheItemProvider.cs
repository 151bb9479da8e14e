/*
 * Supplies the rider's weekly goals to an in-memory cache. The base class receives the clock and
 * cache setup and decides when to resolve, and each resolve fetches the whole goal set from the
 * weekly-goals client.
 */
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.WeeklyGoal.Cache
{
    /// <summary>
    /// Loads the rider's weekly goals from the server; the whole set is one entry.
    /// </summary>
    public class WeeklyGoalCacheItemProvider : SimpleInMemoryCacheItemProvider<SydenorCacheStringKey, WeeklyGoalsContractData>
    {
        private readonly IBffWeeklyGoalsClient weeklyGoalsClient;

        public WeeklyGoalCacheItemProvider(SydenorCacheSetup setup, IBffWeeklyGoalsClient weeklyGoalsClient, ICurrentDateTimeProvider dateTimeProvider)
            : base(dateTimeProvider, setup)
        {
            this.weeklyGoalsClient = weeklyGoalsClient;
        }

        protected override Task<WeeklyGoalsContractData> ResolveInternal(SydenorCacheStringKey id, CancellationToken ct)
        {
            // The key is ignored, so every key leads to the same server call. The cancellation
            // token is passed straight through.
            return weeklyGoalsClient.GetWeeklyGoalsAsync(ct);
        }
    }
}
