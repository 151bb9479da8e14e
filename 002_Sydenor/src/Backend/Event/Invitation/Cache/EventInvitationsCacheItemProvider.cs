/*
 * Caches in memory the list of event invitations fetched with one paged call to the BFF events
 * client.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Sydenor.Backend.Api;
using ArApp.Bff.Model.Response;
using JetBrains.Annotations;
using Sydenor.Backend.Cache.Model;
using Sydenor.Backend.Cache.Provider;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;


namespace Sydenor.Backend.Event.Invitation.Cache
{
    public class EventInvitationsCacheItemProvider : SimpleInMemoryCacheItemProvider<SydenorCacheStringKey, List<EventInvitationContractData>>
    {
        private readonly IBffEventsClient eventsClient;


        public EventInvitationsCacheItemProvider([NotNull] IBffEventsClient eventsClient, [NotNull] ICurrentDateTimeProvider dateTimeProvider, [NotNull] SydenorCacheSetup setup)
            : base(dateTimeProvider, setup)
        {
            this.eventsClient = eventsClient ?? throw new ArgumentNullException(nameof(eventsClient));
        }


        protected override async Task<List<EventInvitationContractData>> ResolveInternal(SydenorCacheStringKey key, CancellationToken ct)
        {
            // The key is not sent with the request, so every key triggers the same call and serves
            // only to keep cache entries apart.
            var requestData = new RequestPagination
                              {
                                  Limit = RequestPagination.DefaultRequestItemsLimit
                              };
            // Only the limit is set and the offset stays at RequestPagination's default, so one
            // fill asks for at most DefaultRequestItemsLimit invitations.
            return await this.eventsClient.GetEventInvitationsAsync(requestData.Offset, requestData.Limit, ct).ConfigureAwait(false);
        }
    }
}
