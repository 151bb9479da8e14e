/*
 * Caches lists of events in memory, one entry per GetEventsContentType value, filled by a paged
 * call to the BFF events client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Sydenor.Backend.Api;
using ArApp.Bff.Model.Requests;
using ArApp.Bff.Model.Response;
using JetBrains.Annotations;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;


namespace Sydenor.Backend.Event.Cache
{
    public class EventsCacheItemProvider : SimpleInMemoryCacheItemProvider<SydenorCacheEnumKey<GetEventsContentType>, List<EventContractData>>
    {
        private readonly IBffEventsClient eventsClient;


        public EventsCacheItemProvider([NotNull] IBffEventsClient eventsClient, [NotNull] ICurrentDateTimeProvider dateTimeProvider, [NotNull] SydenorCacheSetup setup)
            : base(dateTimeProvider, setup)
        {
            this.eventsClient = eventsClient ?? throw new ArgumentNullException(nameof(eventsClient));
        }


        protected override async Task<List<EventContractData>> ResolveInternal(SydenorCacheEnumKey<GetEventsContentType> key, CancellationToken ct)
        {
            // Only the limit is set and the offset keeps RequestPagination's default, so each
            // cache fill makes a single request for at most DefaultRequestItemsLimit events.
            var requestData = new RequestPagination
                              {
                                  Limit = RequestPagination.DefaultRequestItemsLimit
                              };
            // The enum carried by the key selects which content type of events the client
            // requests.
            return await this.eventsClient.GetEventsAsync(key.EnumKey, requestData.Offset, requestData.Limit, ct).ConfigureAwait(false);
        }
    }
}
