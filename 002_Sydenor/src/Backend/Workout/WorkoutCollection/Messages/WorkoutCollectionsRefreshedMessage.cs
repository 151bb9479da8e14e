namespace Sydenor.Backend.Workout.WorkoutCollection.Messages
{
    public class WorkoutCollectionDetailRefreshedMessage
    {
        /// <summary>
        /// Specifies the workout collection slug
        /// </summary>
        public string CollectionSlug { get; }
        
        /// <summary>
        /// Left null when the slug-only constructor is used.
        /// </summary>
        public string CollectionType { get; }

        /// <summary>
        /// Specifies whether the number of items in the collection is changed
        /// </summary>
        public bool CountChanged { get; }

        public WorkoutCollectionDetailRefreshedMessage(string slug, string type, bool countChanged)
        {
            CollectionSlug = slug;
            CollectionType = type;
            CountChanged = countChanged;
        }

        /// <summary>
        /// Used when only the detail page needs refreshing; CollectionType stays null and
        /// CountChanged stays false.
        /// </summary>
        public WorkoutCollectionDetailRefreshedMessage(string slug)
        {
            CollectionSlug = slug;
        }
    }

    /// <summary>
    /// Requests a refresh of the container whose address key is CollectionsKey.
    /// </summary>
    public class WorkoutCollectionsRefreshedMessage
    {
        public WorkoutCollectionsRefreshedMessage(string collectionsKey)
        {
            CollectionsKey = collectionsKey;
        }

        public string CollectionsKey { get; }
    }
}
