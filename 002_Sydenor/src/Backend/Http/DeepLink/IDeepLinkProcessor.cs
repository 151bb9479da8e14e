/*
 * Handles deep link URIs, holding one pending link that can later be processed or discarded, and
 * raising an event for external links.
 */
using System;

namespace Sydenor.Backend.Http.DeepLink
{
    public interface IDeepLinkProcessor
    {
        bool HasPendingDeepLink { get; }
        
        Uri PendingDeepLink { get; }

        bool ProcessDeepLink(Uri uri);
        
        bool ProcessPendingDeepLink();

        event Action<Uri> ExternalDeepLinkReceived;

        void DiscardPendingDeepLink();
    }
}
