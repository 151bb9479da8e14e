/*
 * Deep link message that starts a workout on a route and requires integer workout-id and route-id
 * parameters in the URI; if either is missing or unreadable, it throws ArgumentException with the
 * host and the full URL.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Workout.Deeplink
{
    [UsedImplicitly]
    public class StartWorkoutDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "start-workout";

        private const string RouteIdParameterCaption = "route-id";
        private const string WorkoutIdParameterCaption = "workout-id";

        public int WorkoutId { get; }
        public int RouteId { get; }

        [UsedImplicitly]
        public StartWorkoutDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
            Dictionary<string, string> parameters = ParseParametersFromUri(uri);

            // Workout id is checked first, so a URI missing both parameters reports only
            // workout-id.
            if (!TryGetParameterAsInt(parameters, WorkoutIdParameterCaption, out int workoutId))
            {
                throw new ArgumentException($"Cannot process deeplink: '{uri.Host}'. Missing parameter: '{WorkoutIdParameterCaption}' in the url: {uri.OriginalString}");
            }

            if (!TryGetParameterAsInt(parameters, RouteIdParameterCaption, out int routeId))
            {
                throw new ArgumentException($"Cannot process deeplink: '{uri.Host}'. Missing parameter: '{RouteIdParameterCaption}' in the url: {uri.OriginalString}");
            }

            // Properties are set only after both checks pass; for example, workout-id=3 and
            // route-id=8 give WorkoutId 3 and RouteId 8.
            WorkoutId = workoutId;
            RouteId = routeId;
        }
    }
}
