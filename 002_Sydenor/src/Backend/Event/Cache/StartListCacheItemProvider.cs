/*
 * Caches in memory, per event id string, the list of riders that the BFF events client returns as
 * an event's start list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using ArApp.Bff.Model.Response;
using JetBrains.Annotations;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Utils.DateTimeHelper;


namespace Sydenor.Backend.Event.Cache
{
    public class StartListCacheItemProvider : SimpleInMemoryCacheItemProvider<SydenorCacheStringKey, List<EventRiderData>>
    {
        private readonly IBffEventsClient eventsClient;


        public StartListCacheItemProvider(
            [NotNull] IBffEventsClient eventsClient,
            [NotNull] ICurrentDateTimeProvider currentDateTimeProvider,
            [NotNull] SydenorCacheSetup setup
            )
                : base(currentDateTimeProvider, setup)
        {
            this.eventsClient = eventsClient ?? throw new ArgumentNullException(nameof(eventsClient));
        }


        /// <summary>
        /// The key string goes to the client unchanged as the event id, and ConfigureAwait(false)
        /// keeps the continuation off the caller's synchronization context.
        /// </summary>
        protected override async Task<List<EventRiderData>> ResolveInternal(SydenorCacheStringKey id, CancellationToken ct)
        {
            return await this.eventsClient.GetEventStartListAsync(id.Key, ct).ConfigureAwait(false);
        }
    }
}
