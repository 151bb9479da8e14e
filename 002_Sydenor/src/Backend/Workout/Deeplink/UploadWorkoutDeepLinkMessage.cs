/*
 * Deep link message for the upload-workout host action; it parses no parameters of its own.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Workout.Deeplink
{
    public class UploadWorkoutDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "upload-workout";

        [UsedImplicitly]
        public UploadWorkoutDeepLinkMessage(Uri uri) : base(UriHostAction, uri) { }
    }
}
