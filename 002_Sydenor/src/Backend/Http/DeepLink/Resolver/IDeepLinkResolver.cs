using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Http.DeepLink.Resolver
{
    /// <summary>
    /// Reads DeepLink messages and return model data structure from it
    /// </summary>
    public interface IDeepLinkResolver
    {
        string DeepLinkScheme { get; }
        
        /// <summary>
        /// Only links with DeepLinkScheme are accepted.
        /// </summary>
        bool IsSupportedDeepLink(Uri uri);

        /// <summary>
        /// This should only be called after IsSupportedDeepLink returns true.
        /// </summary>
        IDeepLinkMessage ResolveDeepLink(Uri uri);
    }
}
