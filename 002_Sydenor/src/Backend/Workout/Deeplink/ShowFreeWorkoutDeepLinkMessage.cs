/*
 * Deep-link message for the "show-free-workout" host action, handing that action name and the
 * incoming URI to the shared base message.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Workout.Deeplink
{
    public class ShowFreeWorkoutDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-free-workout";

        public ShowFreeWorkoutDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
        }
    }
}
