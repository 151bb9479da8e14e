/*
 * Deep link message for the show-power-control-workout host action; it reads no parameters of its
 * own.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Workout.Deeplink
{
    public class ShowPowerControlWorkoutDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-power-control-workout";

        public ShowPowerControlWorkoutDeepLinkMessage(Uri uri) : base(UriHostAction, uri) { }
    }
}
