/*
 * Immutable notice of an activity upload's state. It identifies the activity by its local Guid
 * and, once known, by its server id and route id.
 */
using System;

namespace Sydenor.Backend.Activity.Upload
{
    public class ActivityUploadStatusMessage
    {
        public Guid ActivityLocalId { get; }

        public string ActivityId { get; }

        public ActivityUploadState State { get; }

        public int? RouteId { get; }

        public ActivityUploadStatusMessage(Guid localId, ActivityUploadState state)
        {
            ActivityLocalId = localId;
            State = state;
        }

        public ActivityUploadStatusMessage(Guid localId, string globalId, ActivityUploadState state)
        {
            ActivityLocalId = localId;
            State = state;
            ActivityId = globalId;
        }

        /// <summary>
        /// The server id and route id stay null when a constructor does not receive them, and here
        /// the route id defaults to null.
        /// </summary>
        public ActivityUploadStatusMessage(Guid localId, string globalId, ActivityUploadState state, int? routeId = null)
        {
            ActivityLocalId = localId;
            ActivityId = globalId;
            State = state;
            RouteId = routeId;
        }
    }
}
