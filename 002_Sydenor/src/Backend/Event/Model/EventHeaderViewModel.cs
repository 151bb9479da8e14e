/*
 * Turns header contract data into the event's headline data: title, start time, status,
 * registration and capacity counts, creator, type, flags, route, rewards and laps.
 */
using System;
using ArApp.Bff.Model.Content.Response.Event;
using Sydenor.Backend.Content.Model;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Event.Api;

namespace Sydenor.Backend.Event.Model {
    public class EventHeaderViewModel : IContentData {
        public string Title { get; }
        public DateTime StartTimeUtc { get; }
        public EventStatus Status { get; }
        public bool IsUserRegistered { get; }
        public bool IsOfficial { get; }
        public int ParticipantsCount { get; }
        public int Capacity { get; }
        public string Description { get; }
        public CreatedByViewModel CreatedBy { get; }
        public EventType Type { get; }
        public bool IsOnlySmartTrainers { get; }
        public bool Drafting { get; }
        public bool IsPublic { get; }
        public EventRoute Route { get; }
        public int Coins { get; }
        public int Experience { get; }
        
        public int Laps { get; }

        public EventHeaderViewModel(EventHeaderViewModelContractData data) {
            // Rejecting null here keeps every later field read safe from a null reference.
            if (data == null)
                throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");

            Title = data.Title;
            Description = data.Description;
            StartTimeUtc = data.StartTimeUtc;
            Status = data.Status.ToEventStatus();
            IsUserRegistered = data.IsUserRegistered;
            IsOfficial = data.IsOfficial;
            Capacity = data.Capacity;
            ParticipantsCount = data.ParticipantsCount;
            // CreatedBy stays null when the contract has no creator, so UI code must null-check
            // it.
            CreatedBy = data.CreatedBy != null
                ? new CreatedByViewModel(data.CreatedBy)
                : null;
            // Type and status go through the same contract-to-enum conversions used by the other
            // event models.
            Type = data.Type.ToEventType();
            IsOnlySmartTrainers = data.IsOnlySmartTrainers;
            Drafting = data.Drafting;
            IsPublic = data.IsPublic;
            // Unlike CreatedBy, Route is always built, so data.Route must be non-null or
            // EventRoute fails when it reads its fields.
            Route = new EventRoute(data.Route);
            Coins = data.Coins;
            Experience = data.Experience;
            Laps = data.Laps;
        }
    }
}
