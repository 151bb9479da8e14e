/*
 * Flattens an EventDetail into read-only values for display, and registers the result as
 * event-detail content with an id built from the event id. The constructor copies each field once.
 * Optional parts such as the route and the creator collapse to null when absent. Group rides add
 * their leader id. Only IsRegistrable and Description can be changed after construction.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.ContentProvider.Enums;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Route.Model;

namespace Sydenor.Backend.Event.Model
{
    public class EventDetailViewModel : BaseContentData
    {
        /// <summary>
        /// The base receives an empty string. ContentId and DataType are overridden below and set
        /// in this constructor.
        /// </summary>
        public EventDetailViewModel(EventDetail container) : base(string.Empty)
        {
            EventId = container.Id;
            Type = container.Type;
            Title = container.Title;
            StartDateTime = container.StartTimeUtc;
            Status = container.Status;
            IsRegistered = container.IsUserRegistered;
            IsSydenorOfficial = container.IsOfficial;
            Laps = container.Laps;
            RegisteredCount = container.ParticipantsCount;
            Capacity = container.Capacity;
            // With no route, SimplifiedGeometryPoints is null rather than an empty list.
            SimplifiedGeometryPoints = container.Route?.SimplifiedGeometryPoints;
            Thumbnail = container.ImageUrl;
            Coins = container.CoinsForCompletion;
            Drafting = container.Drafting;
            IsPasswordSecured = container.IsPasswordSecured;
            IsPublic = container.IsPublic;
            IsOnlySmartTrainers = container.IsOnlySmartTrainers;
            LateStart = container.LateStart;
            // Owner is the creator's Firebase uid, or null when CreatedBy is missing.
            Owner = container.CreatedBy?.FirebaseUid;
            ForcePresetMaleId = container.ForcePresetMaleId;
            ForcePresetFemaleId = container.ForcePresetFemaleId;
            IsEnterable = container.IsEnterable;
            IsRegistrable = container.IsRegistrable;
            Route = container.Route;
            Description = container.Description;
            // Only the group-ride subtype carries a leader. For every other event type,
            // GroupRideLeaderId keeps its string.Empty initializer.
            if(container is EventGroupRideDetail ride)
            {
                GroupRideLeaderId = ride.LeaderId;
            }
            // For example, an event id "abc" gives the content id "EventDetailViewModel-abc". An
            // invitation view for the same event gets the same id.
            ContentId = "EventDetailViewModel-" + container.Id;
            DataType = ContentDataType.EventDetail;
        }

        public string EventId { get; }
        public EventType Type { get; }
        public string Title { get; }
        public DateTime StartDateTime { get; }
        public EventStatus Status { get; }
        public bool IsRegistered { get; }
        /// <summary>
        /// Settable, unlike most members, so callers can change registrability after building the
        /// view.
        /// </summary>
        public bool IsRegistrable { get; set; }
        public bool IsPublic { get; }
        public int Coins { get; }    
        public bool IsSydenorOfficial { get; }
        public int Laps { get; }
        public int RegisteredCount { get; }
        public int Capacity { get; }
        public IReadOnlyList<RouteGeometryPointData> SimplifiedGeometryPoints { get; }
        public string Thumbnail { get; }
        public int LateStart { get; }
        public string Owner { get; }
        public int? ForcePresetMaleId { get; }
        public int? ForcePresetFemaleId { get; }
        public bool Drafting { get; }
        public string GroupRideLeaderId { get; } = string.Empty;
        public bool IsPasswordSecured { get; }
        public bool IsOnlySmartTrainers { get; }
        public bool IsEnterable { get; }
        public EventRoute Route { get; }
        public string Description { get; set; }

        public override ContentDataType DataType { get; }
        public override string ContentId { get; }
    }
}
