using System;

namespace Sydenor.Backend.Http.DeepLink.Receiver
{
    /// <summary>
    /// Deeplink receiver, must be persisted in DI container
    /// </summary>
    public interface IDeepLinkReceiver
    {
        /// <summary>
        /// This keeps the most recent link so that a late subscriber can still read it.
        /// </summary>
        string LastReceivedDeepLink { get; }
        
        event Action<string> DeepLinkReceived;
    }
}
