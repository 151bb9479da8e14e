/*
 * Extends the event button data with the invitation id, session id and sender name, all copied
 * unchanged from the invitation contract data.
 */
using System;
using ArApp.Bff.Model.Content.Response.Event;
using Sydenor.Backend.Event.Model;

namespace Sydenor.Backend.Event.Invitation.Model {
    public class EventInvitationButtonsViewModel : EventButtonsViewModel {
        
        public string InvitationId { get; }
        public string SessionId { get; }
        public string FromUserName { get; }

        /// <summary>
        /// The base constructor runs first and fills all shared event button fields from the same
        /// data.
        /// </summary>
        public EventInvitationButtonsViewModel(EventInvitationButtonsViewModelContractData data) : base(data) {
            if (data == null) throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            
            InvitationId = data.InvitationId;
            SessionId = data.SessionId;
            FromUserName = data.FromUserName;
        }
    }
}
