using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Common.Interfaces;

namespace Sydenor.Backend.ContentProvider.Container
{
    /// <summary>
    /// A composite container that may support a RecommendedId. If the underlying containers have recommended ids
    /// this container will track the value from the first one.
    /// </summary>
    public abstract class RecommendableCompositeContainer : BaseCompositeContentContainer, IWithRecommendationId
    {
        /// <summary>
        /// Null when no child carries recommended data.
        /// </summary>
        public string RecommendationId { get; private set; }

        protected RecommendableCompositeContainer(IAddressable address, List<IContentContainer> containers, 
            ContentContainerMetaData metaData, bool preload, bool canLoadMore) 
            : base(address, containers, metaData, preload, canLoadMore)
        {
            // Read at construction too, because children may be passed in before SetContainers is
            // ever called.
            RecommendationId = ExtractRecommendationId(Containers);
        }

        public override void SetContainers(IEnumerable<IContentContainer> newContainers)
        {
            base.SetContainers(newContainers);
            RecommendationId = ExtractRecommendationId(Containers);
        }

        /// <summary>
        /// Only the first recommended child counts, even if that child's data or id is null.
        /// </summary>
        private static string ExtractRecommendationId(IEnumerable<IContentContainer> containers) => (containers
            ?.FirstOrDefault(c => c is IDataContentContainer<IRecommendedContentData>) as
            IDataContentContainer<IRecommendedContentData>)?.Data?.RecommendationId;
    }
}
