/*
 * Deep link message for the show-slope-control-workout host action; it reads no parameters of its
 * own.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Workout.Deeplink
{
    public class ShowSlopeControlWorkoutDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-slope-control-workout";

        public ShowSlopeControlWorkoutDeepLinkMessage(Uri uri) : base(UriHostAction, uri) { }
    }
}
