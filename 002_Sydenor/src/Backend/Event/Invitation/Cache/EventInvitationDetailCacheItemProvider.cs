/*
 * Fills a cache of single event-invitation details by fetching one invitation by its string id
 * from the BFF events client.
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


namespace Sydenor.Backend.Event.Invitation.Cache
{
    public class EventInvitationDetailCacheItemProvider : BaseBffDetailCacheItemProvider<EventInvitationDetailContractData>
    {
        private readonly IBffEventsClient eventsClient;


        public EventInvitationDetailCacheItemProvider([NotNull] IBffEventsClient eventsClient, [NotNull] ICurrentDateTimeProvider currentDateTimeProvider, [NotNull] SydenorCacheSetup setup)
            : base(currentDateTimeProvider, setup)
        {
            // A null client fails here at construction.
            this.eventsClient = eventsClient ?? throw new ArgumentNullException(nameof(eventsClient));
        }


        /// <summary>
        /// The key string is sent as the invitation id and the awaited result is returned as is.
        /// ConfigureAwait(false) keeps the continuation off the caller's synchronization context.
        /// </summary>
        protected override async Task<EventInvitationDetailContractData> ResolveInternal(SydenorCacheStringKey id, CancellationToken ct)
        {
            return await this.eventsClient.GetEventInvitationAsync(id.Key, ct).ConfigureAwait(false);
        }
    }
}
