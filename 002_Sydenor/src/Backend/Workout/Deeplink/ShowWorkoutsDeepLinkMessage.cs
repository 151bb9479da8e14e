/*
 * Deep link message for the show-workouts host action; it reads no parameters beyond what the base
 * class handles.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Workout.Deeplink
{
    [UsedImplicitly]
    public class ShowWorkoutsDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-workouts";

        [UsedImplicitly]
        public ShowWorkoutsDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
        }
    }
}
