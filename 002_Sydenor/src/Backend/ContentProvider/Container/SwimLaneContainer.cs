/*
 * Composite container for a swim lane that keeps a presentation style and an optional floating
 * background URL alongside its title and description metadata.
 */
using System.Collections.Generic;

namespace Sydenor.Backend.ContentProvider.Container
{
    public class SwimLaneContainer : BaseCompositeContentContainer
    {
        public SwimLanePresentationStyle PresentationStyle { get; }
        public string FloatingBackgroundUrl { get; }
			
        public SwimLaneContainer(IAddressable address, 
            string title,
            string description, 
            SwimLanePresentationStyle presentationStyle,
            List<IContentContainer> containers = null, 
            bool preload = false,
            bool canLoadMore = false,
            string floatingBackgroundUrl = null)
            : base(address, containers, new ContentContainerMetaData(title, description), 
                preload, canLoadMore)
        {
            PresentationStyle = presentationStyle;
            FloatingBackgroundUrl = floatingBackgroundUrl;
        }
    }
}
