// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Content.Response.Event): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Response;

namespace ArApp.Bff.Model.Content.Response.Event
{
    public class EventButtonsViewModelContractData
    {
        public string Id { get; set; }
        public bool IsEnterable { get; set; }
        public bool IsPasswordSecured { get; set; }
        public bool IsRegistrable { get; set; }
        public bool IsUserRegistered { get; set; }
        public string LeaderFirebaseUid { get; set; }
        public int ParticipantsCount { get; set; }
        public EventRouteData Route { get; set; }
        public ArApp.Bff.Model.Response.EventStatus Status { get; set; }
        public ArApp.Bff.Model.Response.EventType Type { get; set; }
    }
    public class EventHeaderViewModelContractData
    {
        public int Capacity { get; set; }
        public int Coins { get; set; }
        public CreatedByContractData CreatedBy { get; set; }
        public string Description { get; set; }
        public bool Drafting { get; set; }
        public int Experience { get; set; }
        public bool IsOfficial { get; set; }
        public bool IsOnlySmartTrainers { get; set; }
        public bool IsPublic { get; set; }
        public bool IsUserRegistered { get; set; }
        public int Laps { get; set; }
        public int ParticipantsCount { get; set; }
        public EventRouteData Route { get; set; }
        public DateTime StartTimeUtc { get; set; }
        public string Title { get; set; }
        public ArApp.Bff.Model.Response.EventStatus Status { get; set; }
        public ArApp.Bff.Model.Response.EventType Type { get; set; }
    }
    public class EventInvitationButtonsViewModelContractData : EventButtonsViewModelContractData
    {
        public string FromUserName { get; set; }
        public string InvitationId { get; set; }
        public string SessionId { get; set; }
    }
    public class EventInvitationHeaderViewModelContractData : EventHeaderViewModelContractData { }
    public class EventInvitationTileViewModelContractData : EventTileViewModelContractData
    {
        public string InvitationId { get; set; }
    }
    public class EventRouteProfileViewModelContractData
    {
        public double AscendedMeters { get; set; }
        public List<ArApp.Bff.Model.Response.RouteGeometryPointContractData> Geometry { get; set; }
    }
    public class EventTileViewModelContractData
    {
        public int Capacity { get; set; }
        public string CaptionTag { get; set; }
        public int CoinsForCompletion { get; set; }
        public bool Drafting { get; set; }
        public string Id { get; set; }
        public string ImageUrl { get; set; }
        public bool IsOfficial { get; set; }
        public bool IsOnlySmartTrainers { get; set; }
        public bool IsPasswordSecured { get; set; }
        public bool IsPublic { get; set; }
        public bool IsUserRegistered { get; set; }
        public int Laps { get; set; }
        public int ParticipantsCount { get; set; }
        public DateTime StartTimeUtc { get; set; }
        public string Title { get; set; }
        public ArApp.Bff.Model.Response.EventRouteData Route { get; set; }
        public ArApp.Bff.Model.Response.EventStatus Status { get; set; }
        public ArApp.Bff.Model.Response.EventType Type { get; set; }
    }
}
