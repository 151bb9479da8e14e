/*
 * Handles the buy-subscription deep link by dispatching a ShowSubscriptionCommand through the
 * injected command dispatcher, so whatever processor is registered for that command decides what
 * appears.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.UI.Subscription.Command;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class BuySubscriptionResolver : DeepLinkMessageResolverBase<BuySubscriptionDeepLinkMessage>
    {
        private readonly IAppCommandDispatcher commandDispatcher;

        public BuySubscriptionResolver(IAppCommandDispatcher commandDispatcher)
        {
            // A dispatcher is required here because Resolve uses it unconditionally.
            this.commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
        }


        protected override void Resolve(BuySubscriptionDeepLinkMessage message)
        {
            // The message carries nothing this resolver reads; only its type matters.
            commandDispatcher.Dispatch(new ShowSubscriptionCommand());
        }

    }
}
