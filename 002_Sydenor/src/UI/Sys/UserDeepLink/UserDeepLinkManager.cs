/*
 * Connects deep-link messages to the resolver. The constructor subscribes the manager to the event
 * aggregator, and each published BaseSydenorDeepLinkMessage then reaches Handle, which passes it
 * to UserDeepLinkResolver. It also lets callers run or drop a pending deep link held by
 * DeepLinkProcessor. Dispose must be called to unsubscribe, or the aggregator keeps delivering
 * messages to this instance.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.PlatformSpecific;

namespace Sydenor.UI.Sys.UserDeepLink
{
    public class UserDeepLinkManager : IHandle<BaseSydenorDeepLinkMessage>, IDisposable
    {
        private readonly UserDeepLinkResolver userDeepLinkResolver;
        private readonly IEventAggregator messenger;
        private readonly DeepLinkProcessor deepLinkProcessor;
        private readonly PlatformMethods platformMethods;

        public UserDeepLinkManager(UserDeepLinkResolver userDeepLinkResolver, IEventAggregator messenger, DeepLinkProcessor deepLinkProcessor, PlatformMethods platformMethods)
        {
            this.userDeepLinkResolver = userDeepLinkResolver ?? throw new ArgumentNullException(nameof(userDeepLinkResolver));
            this.messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            this.deepLinkProcessor = deepLinkProcessor ?? throw new ArgumentNullException(nameof(deepLinkProcessor));
            this.platformMethods = platformMethods ?? throw new ArgumentNullException(nameof(platformMethods));

            // Subscribing inside the constructor means the manager can receive messages as soon as
            // it exists.
            this.messenger.SubscribeBeginOnUIThread(this);
        }

        /// <summary>
        /// With no pending link this does nothing. Otherwise it asks the processor to handle the
        /// link and raises the app window only when the processor reports success.
        /// </summary>
        public void TryProcessPendingDeeplink()
        {
            if (!deepLinkProcessor.HasPendingDeepLink)
            {
                return;
            }

            if (deepLinkProcessor.ProcessPendingDeepLink())
            {
                this.platformMethods?.BringAppWindowToFront();
            }
            
            // The pending link is discarded whether processing succeeded or failed, so a later
            // call never retries the same link.
            deepLinkProcessor.DiscardPendingDeepLink();
        }
        
        /// <summary>
        /// Returns true only when a pending link existed and was dropped, so callers can tell
        /// whether a link was waiting.
        /// </summary>
        public bool TryDiscardPendingDeepLink()
        {
            if (!deepLinkProcessor.HasPendingDeepLink)
            {
                return false;
            }

            deepLinkProcessor.DiscardPendingDeepLink();
            return true;
        }

        /// <summary>
        /// Any message type without a registered resolver is only logged by the resolver, not
        /// thrown.
        /// </summary>
        public void Handle(BaseSydenorDeepLinkMessage message)
        {
            this.userDeepLinkResolver.Resolve(message);
        }

        public void Dispose()
        {
            this.messenger.Unsubscribe(this);
        }
    }
}
