/*
 * Typed wrappers for detail-page sections: header, route profile, buttons, data table, graph and
 * video. Each subclass adds nothing beyond its type, so the section kind is carried only by the
 * runtime type. Data and address handling come from BaseDataContentContainer.
 * ContentContainerFactory creates all of them, adjusting the address first for every kind except
 * video.
 */
using Sydenor.Backend.ContentProvider.Model;

namespace Sydenor.Backend.ContentProvider.Container
{
    public class DetailPageContainer<T> : BaseDataContentContainer<T> where T : IContentData
    {
        /// <summary>
        /// The constructor is protected, so although the class is not abstract it can only be
        /// created through a subclass.
        /// </summary>
        protected DetailPageContainer(IAddressable address, T data) : base(address, data)
        {
        }
    }
    
    public class DetailPageHeaderContainer<T> : DetailPageContainer<T> where T : IContentData
    {
        public DetailPageHeaderContainer(IAddressable address, T data) : base(address, data)
        {
        }
    }
    
    public class DetailPageRouteProfileContainer<T> : DetailPageContainer<T> where T : IContentData
    {
        public DetailPageRouteProfileContainer(IAddressable address, T data) : base(address, data)
        {
        }
    }
    
    public class DetailPageButtonsContainer<T> : DetailPageContainer<T> where T : IContentData
    {
        public DetailPageButtonsContainer(IAddressable address, T data) : base(address, data)
        {
        }
    }
    
    public class DetailPageDataTableContainer<T> : DetailPageContainer<T> where T : IContentData
    {
        public DetailPageDataTableContainer(IAddressable address, T data) : base(address, data)
        {
        }
    }
    
    public class DetailPageDataGraphContainer<T> : DetailPageContainer<T> where T : IContentData
    {
        public DetailPageDataGraphContainer(IAddressable address, T data) : base(address, data)
        {
        }
    }
    
    public class DetailPageDataVideoContainer<T> : DetailPageContainer<T> where T : IContentData
    {
        public DetailPageDataVideoContainer(IAddressable address, T data) : base(address, data)
        {
        }
    }
}
