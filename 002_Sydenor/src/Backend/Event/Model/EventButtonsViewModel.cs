/*
 * Turns button contract data into the state an event's action buttons need: registration flags,
 * password protection, participant count, leader uid, route, type and status.
 */
using System;
using ArApp.Bff.Model.Content.Response.Event;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Event.Api;

namespace Sydenor.Backend.Event.Model {
    public class EventButtonsViewModel : IContentData {
         public string EventId { get; }
        public string GroupRideLeaderFirebaseUid { get; }
        public EventType Type { get; }
        public EventStatus Status { get; }
        public bool IsRegistered { get; }
        public bool IsRegistrable { get; }
        public bool IsEnterable { get; }
        public bool IsPasswordSecured { get; }
        public int RegisteredCount { get; }
        public EventRoute Route { get; }        

        public EventButtonsViewModel(EventButtonsViewModelContractData data) {
            if (data == null) throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            
            EventId = data.Id;
            // Status and type arrive as contract values and are converted to domain enums through
            // extension methods.
            Status = data.Status.ToEventStatus();
            IsRegistered = data.IsUserRegistered;
            IsPasswordSecured = data.IsPasswordSecured;
            GroupRideLeaderFirebaseUid = data.LeaderFirebaseUid;
            IsEnterable = data.IsEnterable;
            // RegisteredCount takes the participants count from the contract.
            RegisteredCount = data.ParticipantsCount;
            // data.Route must be non-null, because EventRoute reads its fields directly.
            Route = new EventRoute(data.Route);
            Type = data.Type.ToEventType();
            IsRegistrable = data.IsRegistrable;
            IsPasswordSecured = data.IsPasswordSecured;
        }
    }
}
