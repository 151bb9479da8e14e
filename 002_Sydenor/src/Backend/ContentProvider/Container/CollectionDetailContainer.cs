/*
 * Composite container for a collection detail screen, whose address is the parent address extended
 * by the collection slug.
 */
using System.Collections.Generic;
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.ContentProvider.Container
{
    public class CollectionDetailContainer : RecommendableCompositeContainer
    {
        public CollectionMetaData CollectionMetaData => MetaData as CollectionMetaData;
        
        public CollectionDetailContainer(
            IAddressable parentAddress, 
            List<IContentContainer> containers, 
            CollectionMetaData metaData,
            bool preload,
            bool canLoadMore) 
            : base(parentAddress.WithComponent(metaData.Slug), containers, metaData, preload, 
                canLoadMore && containers is {Count: >= 48})
        {
        }
    }
}
