/*
 * Async access to events: listing and paging, details, start lists, registration and invitations.
 * Every method accepts a CancellationToken, and several take a force flag that is false by
 * default.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ArApp.Bff.Model.Requests;
using Sydenor.Backend.Event.Invitation.Model;
using Sydenor.Backend.Event.Model;

namespace Sydenor.Backend.Event
{
    public interface IEventManager
    {
        /// <summary>
        /// First set of events for a content type; GetNextEventsAsync continues the list with an
        /// offset and a limit.
        /// </summary>
        Task<IReadOnlyList<EventOverview>> GetEventsAsync(GetEventsContentType content,
                                                          bool force = false,
                                                          CancellationToken ct = default);

        Task<IReadOnlyList<EventOverview>> GetNextEventsAsync(GetEventsContentType content,
                                                              int offset,
                                                              int limit,
                                                              CancellationToken ct = default);

        Task<EventDetail> GetEventDetailAsync(string id, bool force = false, CancellationToken ct = default);

        /// <summary>
        /// Unlike GetEventDetailAsync, this call has no force flag.
        /// </summary>
        Task<EventDetail> GetFreshEventDetailAsync(string id, CancellationToken ct = default);

        Task<IReadOnlyList<EventRider>> GetStartListAsync(string eventId, CancellationToken ct = default);

        /// <summary>
        /// Register if passphrase is default value
        /// </summary>
        Task<EventDetail> RegisterAsync(string eventId,
                                        string passphrase = null,
                                        string invitationId = null,
                                        CancellationToken ct = default);

        /// <summary>
        /// Returns an EventDetail, as RegisterAsync does.
        /// </summary>
        Task<EventDetail> UnregisterAsync(string eventId, CancellationToken ct = default);

        Task<EventInvitationDetail> GetEventInvitationDetailAsync(string id,
                                                                  bool force = false,
                                                                  CancellationToken ct = default);

        Task<IReadOnlyList<EventInvitation>> GetEventInvitationsAsync(
            bool force = false,
            CancellationToken ct = default);

        /// <summary>
        /// Continues the invitation list from an offset, with a limit on how many to return.
        /// </summary>
        Task<IReadOnlyList<EventInvitation>> GetNextEventInvitationsAsync(int offset, int limit,
                                                                          CancellationToken ct = default);

        Task<bool> RejectInvitationAsync(string invitationId, CancellationToken ct = default);

        /// <summary>
        /// Returns only the count; it lacks the Async suffix but still returns a Task.
        /// </summary>
        Task<int> GetEventInvitationsCount(CancellationToken ct = default);
    }
}
