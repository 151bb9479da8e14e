/*
 * Caches in memory, per URL string, a map from SydenorAttribute to a series of numbers downloaded
 * through the HTTP request manager on its Models queue.
 */
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Utils.DateTimeHelper;


namespace Sydenor.Backend.Event.Cache
{
    public class TimeSeriesCacheItemProvider : SimpleInMemoryCacheItemProvider<SydenorCacheStringKey, Dictionary<SydenorAttribute, List<double>>>
    {
        private readonly IHttpRequestManager requestManager;

        public TimeSeriesCacheItemProvider(
            [NotNull] IHttpRequestManager requestManager,
            [NotNull] ICurrentDateTimeProvider currentDateTimeProvider,
            [NotNull] SydenorCacheSetup setup
            )
                : base(currentDateTimeProvider, setup)
        {
            this.requestManager = requestManager ?? throw new ArgumentNullException(nameof(requestManager));
        }


        /// <summary>
        /// This method is not async: the operation's task is returned directly, so its result or
        /// fault flows straight to the caller.
        /// </summary>
        protected override Task<Dictionary<SydenorAttribute, List<double>>> ResolveInternal(SydenorCacheStringKey id, CancellationToken ct)
        {
            // The key must be an absolute URI, because otherwise the Uri constructor throws
            // UriFormatException before any request is queued.
            var virtualGroupRideLeaderCdnOperation = new VirtualGroupRideLeaderCdnOperation(new Uri(id.Key), null, ct);
            return virtualGroupRideLeaderCdnOperation.SendAsync(this.requestManager, QueueId.Models);
        }
    }
}
