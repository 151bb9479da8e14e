/*
 * Fills a cache of single-event details by fetching one event by its string id from the BFF events
 * client.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using JetBrains.Annotations;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider.Advanced;
using Sydenor.Backend.Utils.DateTimeHelper;


namespace Sydenor.Backend.Event.Cache
{
    public class EventDetailCacheItemProvider : BaseBffDetailCacheItemProvider<EventDetailContractData>
    {
        private readonly IBffEventsClient eventsClient;


        public EventDetailCacheItemProvider([NotNull] IBffEventsClient eventsClient, [NotNull] ICurrentDateTimeProvider currentDateTimeProvider, [NotNull] SydenorCacheSetup setup)
            : base(currentDateTimeProvider, setup)
        {
            // A null client fails here at construction rather than at the first fetch.
            this.eventsClient = eventsClient ?? throw new ArgumentNullException(nameof(eventsClient));
        }


        protected override async Task<EventDetailContractData> ResolveInternal(SydenorCacheStringKey id, CancellationToken ct)
        {
            // The key string is passed as the event id, and ConfigureAwait(false) lets the
            // continuation run without the caller's synchronization context.
            return await this.eventsClient.GetEventAsync(id.Key, false, ct).ConfigureAwait(false);
        }
    }
}
