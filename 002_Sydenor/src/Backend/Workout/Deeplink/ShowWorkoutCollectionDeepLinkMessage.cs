/*
 * Deep link message for the show-workout-collection action, reporting Workout as its collection
 * type to the collection base class.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Workout.Deeplink
{
    /// <summary>
    /// Used for display collections of:
    /// <para>WorkoutTiles</para>
    /// </summary>
    public class ShowWorkoutCollectionDeepLinkMessage : BaseShowCollectionDeepLinkMessage
    {
        public const string UriHostAction = "show-workout-collection";
        public override string CollectionType => "Workout";

        /// <summary>
        /// This base takes the URI first and the action second.
        /// </summary>
        public ShowWorkoutCollectionDeepLinkMessage(Uri uri) : base(uri, UriHostAction) { }
    }
}
