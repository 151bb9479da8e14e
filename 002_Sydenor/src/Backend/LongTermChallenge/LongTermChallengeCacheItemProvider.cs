/*
 * Supplies the cache with long-term challenge data by fetching it from the backend-for-frontend
 * client whenever the base cache provider needs to resolve an entry. The constructor passes the
 * clock and cache setup to the base class, and this class adds only the fetch step.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider.Advanced;
using Sydenor.Backend.Utils.DateTimeHelper;

namespace Sydenor.Backend.LongTermChallenge
{
     public class LongTermChallengeCacheItemProvider: BaseBffDetailCacheItemProvider<LongTermChallengeContractData>
     {
          private readonly IBffLongTermChallengeClient bffClient;

          public LongTermChallengeCacheItemProvider(
               IBffLongTermChallengeClient bffClient,
               ICurrentDateTimeProvider currentDateTimeProvider,
               SydenorCacheSetup setup
          )
               : base(currentDateTimeProvider, setup)
          {
               // A null client fails at construction rather than on the first cache miss.
               this.bffClient = bffClient ?? throw new ArgumentNullException(nameof(bffClient));
          }

          protected override async Task<LongTermChallengeContractData> ResolveInternal(SydenorCacheStringKey id, CancellationToken ct)
          {
               // The request takes only the cancellation token, so the result does not depend on
               // the key passed in `id`.
               return await bffClient.GetAsync(ct).ConfigureAwait(false);
          }
     }
}
