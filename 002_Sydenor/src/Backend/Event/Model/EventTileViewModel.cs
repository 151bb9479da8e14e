/*
 * Produces the data an event tile shows, either from an already converted EventOverview or
 * straight from tile contract data. Both paths fill the same properties, with the same route
 * fallbacks and an analytics record tagged "event" with the event id. The overview path copies
 * enums as they are, while the contract path converts type and status itself.
 */
using System;
using ArApp.Bff.Model.Content.Response.Event;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Event.Api;
using Sydenor.Backend.Route.Api;
using PeldaRia.Analytics;

namespace Sydenor.Backend.Event.Model {
    public class EventTileViewModel : BaseTileViewModel {
        public string EventId { get; }
        public EventType Type { get; }
        public string Title { get; }
        public DateTime StartDateTime { get; }
        public EventStatus Status { get; }
        public bool IsRegistered { get; }
        public bool Drafting { get; }
        public bool IsPublic { get; }
        public bool IsPasswordSecured { get; }
        public bool IsOnlySmartTrainers { get; }
        public bool IsSydenorOfficial { get; }
        public int Laps { get; }
        public int Coins { get; }
        public double DistanceMeters { get; }
        public double AscendedMeters { get; }
        public int RegisteredCount { get; }
        public int Capacity { get; }
        public System.Collections.Generic.IReadOnlyList<Sydenor.Backend.Route.Model.RouteGeometryPointData> SimplifiedGeometryPoints { get; }
        public string Thumbnail { get; }
        /// <summary>
        /// Set once in each constructor from the kind "event" and EventId.
        /// </summary>
        public override IAddressableViewAnalyticsData Analytics { get; }

        /// <summary>
        /// The base gets an empty string as its first argument and the optional caption tag, which
        /// defaults to null.
        /// </summary>
        public EventTileViewModel(EventOverview container, string captionTag = default(string)) : base(string.Empty,
            captionTag) {
            // The overview's Id, not its EventId, becomes the tile's EventId.
            EventId = container.Id;
            Type = container.Type;
            Title = container.Title;
            StartDateTime = container.StartTimeUtc;
            Coins = container.CoinsForCompletion;
            Status = container.Status;
            IsRegistered = container.IsUserRegistered;
            IsSydenorOfficial = container.IsOfficial;
            Laps = container.Laps;
            // Without a route, distance and ascent become 0 instead of throwing; for example, a
            // null Route gives DistanceMeters 0 and AscendedMeters 0.
            DistanceMeters = container.Route?.DistanceMeters ?? 0;
            AscendedMeters = container.Route?.AscendedMeters ?? 0;
            RegisteredCount = container.ParticipantsCount;
            Capacity = container.Capacity;
            // SimplifiedGeometryPoints stays null when there is no route, so tile rendering must
            // handle null geometry.
            SimplifiedGeometryPoints = container.Route?.SimplifiedGeometryPoints;
            Thumbnail = container.ImageUrl;
            Drafting = container.Drafting;
            IsPublic = container.IsPublic;
            IsPasswordSecured = container.IsPasswordSecured;
            IsOnlySmartTrainers = container.IsOnlySmartTrainers;
            Analytics = new TileAddressableAnalyticsData("event", EventId);
        }        

        /// <summary>
        /// data must be non-null, since the base call already reads data.CaptionTag.
        /// </summary>
        public EventTileViewModel(EventTileViewModelContractData data) : base(string.Empty, data.CaptionTag) {
            EventId = data.Id;
            // Here type and status arrive as contract values and are converted, unlike the
            // overview constructor.
            Type = data.Type.ToEventType();
            Title = data.Title;
            StartDateTime = data.StartTimeUtc;
            Coins = data.CoinsForCompletion;
            Status = data.Status.ToEventStatus();
            IsRegistered = data.IsUserRegistered;
            IsSydenorOfficial = data.IsOfficial;
            Laps = data.Laps;
            DistanceMeters = data.Route?.DistanceMeters ?? 0;
            AscendedMeters = data.Route?.AscendedMeters ?? 0;
            RegisteredCount = data.ParticipantsCount;
            Capacity = data.Capacity;
            // The null-conditional cuts off the whole chain, so a null Route gives null geometry
            // rather than calling the conversion.
            SimplifiedGeometryPoints = data.Route?.SimplifiedGeometryPoints.ToRouteGeometryPointData();
            Thumbnail = data.ImageUrl;
            Drafting = data.Drafting;
            IsPublic = data.IsPublic;
            IsPasswordSecured = data.IsPasswordSecured;
            IsOnlySmartTrainers = data.IsOnlySmartTrainers;
            Analytics = new TileAddressableAnalyticsData("event", EventId);
        }
    }
}
