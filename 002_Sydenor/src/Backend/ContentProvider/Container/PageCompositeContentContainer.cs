/*
 * Page-level composite container with preload and load-more both fixed off; metadata defaults to
 * null.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.ContentProvider.Container
{
    public class PageCompositeContentContainer : BaseCompositeContentContainer
    {
        public PageCompositeContentContainer(
            IAddressable address,
            List<IContentContainer> containers, 
            ContentContainerMetaData metaData = null) 
            : base(address, containers, metaData, false, false)
        {
        }
    }
}
