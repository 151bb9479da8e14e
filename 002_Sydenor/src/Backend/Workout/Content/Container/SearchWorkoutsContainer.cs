using System.Collections.Generic;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.Model;

namespace Sydenor.Backend.Workout.Content.Container
{
    /// <summary>
    /// Tags offered by the workout search filter, the tile style of the results, and whether the
    /// results are the initial content (global collections) rather than a search.
    /// </summary>
    public sealed class SearchWorkoutsMetaData : ContentContainerMetaData
    {
        public SearchWorkoutsMetaData(IReadOnlyList<WorkoutTagGroup> tags, SwimLanePresentationStyle tileStyle, bool initialContent)
            : base(null, null, null)
        {
            Tags = tags;
            TileStyle = tileStyle;
            InitialContent = initialContent;
        }

        public IReadOnlyList<WorkoutTagGroup> Tags { get; }
        public SwimLanePresentationStyle TileStyle { get; }
        public bool InitialContent { get; }
    }

    /// <summary>
    /// The workout search screen's results with the search metadata.
    /// </summary>
    public class SearchWorkoutsContainer : RecommendableCompositeContainer
    {
        public SearchWorkoutsMetaData SearchMetaData => MetaData as SearchWorkoutsMetaData;

        public SearchWorkoutsContainer(IAddressable address, List<IContentContainer> containers, SearchWorkoutsMetaData metaData, bool canLoadMore = true)
            : base(address, containers, metaData, true, canLoadMore)
        {
        }
    }
}
