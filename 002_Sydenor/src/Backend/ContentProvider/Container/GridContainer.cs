/*
 * Composite container shown as a grid; it stores a presentation style and an optional remote app
 * action alongside the base child list.
 */
using System.Collections.Generic;
using Sydenor.Backend.Sys;

namespace Sydenor.Backend.ContentProvider.Container
{
    public class GridContainer : BaseCompositeContentContainer
    {
        public SwimLanePresentationStyle PresentationStyle { get; }
        public RemoteAppAction RemoteAppAction { get; }

        public GridContainer(IAddressable address,
            string title,
            SwimLanePresentationStyle presentationStyle,
            List<IContentContainer> containers = null,
            bool preload = false, 
            bool canLoadMore = false, RemoteAppAction remoteAppAction = null) 
            : base(address, containers, new ContentContainerMetaData(title), 
                preload, canLoadMore)
        {
            PresentationStyle = presentationStyle;
            RemoteAppAction = remoteAppAction;
        }
    }
}
