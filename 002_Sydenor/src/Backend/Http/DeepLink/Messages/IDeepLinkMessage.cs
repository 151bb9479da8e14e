using System;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
    /// <summary>
    /// The standard interface for all processed deeplinks - get only readonly values - a param for receiver content processing.
    /// </summary>
    public interface IDeepLinkMessage
    {
        string UriHost { get; }
        
        string UriScheme { get; }

        Uri OriginalUri { get; }

        /// <summary>
        /// This is the id read from the link and used by the content that receives it.
        /// </summary>
        string UuId { get; }
    }
}
