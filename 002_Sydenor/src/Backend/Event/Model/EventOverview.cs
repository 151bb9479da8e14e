/*
 * Converts event contract data into a read-only event summary that is the base for EventDetail and
 * is used by invitations and tiles. It maps type and status to domain enums and wraps the route.
 * It also guarantees a non-null friends list.
 */
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Event.Api;

namespace Sydenor.Backend.Event.Model {
    public class EventOverview {
        /// <summary>
        /// Id is the value EventDetail parses as the session GUID and the tile model exposes as
        /// EventId; EventId here is a separate contract value.
        /// </summary>
        public string Id { get; }
        public string EventId { get; }
        public string Title { get; }
        public DateTime StartTimeUtc { get; }
        public EventType Type { get; }
        public string ImageUrl { get; }
        public int Laps { get; }
        public int CoinsForCompletion { get; }
        public int ExperienceForCompletion { get; }
        public int ParticipantsCount { get; }
        public int Capacity { get; }
        public bool IsOfficial { get; }
        public bool Drafting { get; }
        public bool IsPasswordSecured { get; }
        public bool IsPublic { get; }
        public bool IsOnlySmartTrainers { get; }
        public bool IsUserRegistered { get; }
        public EventStatus Status { get; }
        public IReadOnlyList<EventFriendRiderData> ParticipantsFriends { get; }
        public EventRoute Route { get; }
        
        public EventOverview(EventContractData container) {
            Id = container.Id;
            EventId = container.EventId;
            Title = container.Title;
            // The contract's StartDateTime is taken as the UTC start time.
            StartTimeUtc = container.StartDateTime;
            Type = container.Type.ToEventType();
            ImageUrl = container.ImageUrl;
            Laps = container.Laps;
            CoinsForCompletion = container.CoinsForCompletion;
            ExperienceForCompletion = container.ExperienceForCompletion;
            ParticipantsCount = container.ParticipantsCount;
            Capacity = container.Capacity;
            IsOfficial = container.IsOfficial;
            Drafting = container.Drafting;
            IsPasswordSecured = container.IsPasswordSecured;
            IsPublic = container.IsPublic;
            IsOnlySmartTrainers = container.IsOnlySmartTrainers;
            IsUserRegistered = container.IsUserRegistered;
            Status = container.Status.ToEventStatus();
            // A missing route yields a null Route, so consumers such as EventTileViewModel use
            // null-conditional access.
            Route = container.Route == null ? null : new EventRoute(container.Route);
            // The friends are copied into a new list, so the property is never null; a null
            // contract list gives an empty one, and later changes to the contract list do not show
            // here.
            ParticipantsFriends = container.ParticipantsFriends == null ? new List<EventFriendRiderData>() : new List<EventFriendRiderData>(container.ParticipantsFriends);
        }
    }
}
