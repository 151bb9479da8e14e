/*
 * Deep link message that opens a workout's detail screen and requires an integer workout-id
 * parameter in the URI.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Workout.Deeplink
{
    [UsedImplicitly]
    public class ShowWorkoutDetailDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-workout-detail";

        private const string WorkoutIdParameterCaption = "workout-id";

        public int WorkoutId { get; }

        [UsedImplicitly]
        public ShowWorkoutDetailDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
            var parameters = ParseParametersFromUri(uri);
            // A URI with workout-id=12 gives WorkoutId 12; a missing value, or one
            // TryGetParameterAsInt cannot read, throws ArgumentException naming the host and the
            // full URL.
            if (!TryGetParameterAsInt(parameters, WorkoutIdParameterCaption, out var id))
            {
                throw new ArgumentException($"Cannot process deeplink: '{uri.Host}'. Missing parameter: '{WorkoutIdParameterCaption}' in the url: {uri.OriginalString}");
            }

            WorkoutId = id;
        }
    }
}
