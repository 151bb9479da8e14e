/*
 * Holds the route elevation profile for an invitation: the geometry points, kept as given, and the
 * total ascent in metres.
 */
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Content.Response.Event;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Event.Invitation.Model {
    public class EventInvitationRouteProfileViewModel : IContentData {
        public IReadOnlyList<RouteGeometryPointContractData> Geometry { get; }
        public double AscendedMeters { get; }

        public EventInvitationRouteProfileViewModel(EventRouteProfileViewModelContractData data) {
            if (data == null) throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");

            // Null geometry is rejected here, so consumers can iterate Geometry without a null
            // check; an empty list is still accepted.
            Geometry = data.Geometry ?? throw new ArgumentNullException(nameof(Geometry), "Geometry cannot be null.");
            AscendedMeters = data.AscendedMeters;
        }
    }
}
