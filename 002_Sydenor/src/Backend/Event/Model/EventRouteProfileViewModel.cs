/*
 * Wraps route profile contract data as content data, exposing its geometry points and total
 * ascent; construction throws ArgumentNullException when the contract or its geometry is null, so
 * Geometry is never null afterwards.
 */
#nullable enable
using System;
using System.Collections.Generic;
using ArApp.Bff.Model.Content.Response.Event;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.Event.Model
{
    public class EventRouteProfileViewModel : IContentData
    {
        public IReadOnlyList<RouteGeometryPointContractData> Geometry { get; }
        public double AscendedMeters { get; }

        public EventRouteProfileViewModel(EventRouteProfileViewModelContractData data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data), "Contract data cannot be null.");
            // The exception names the Geometry property, not the parameter; AscendedMeters has no
            // check, so zero or negative values pass through.
            Geometry = data.Geometry ?? throw new ArgumentNullException(nameof(Geometry), "Geometry cannot be null.");
            AscendedMeters = data.AscendedMeters;
        }
    }
}
