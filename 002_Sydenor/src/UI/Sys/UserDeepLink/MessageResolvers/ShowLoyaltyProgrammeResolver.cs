/*
 * Resolves the loyalty programme deep link by dispatching a ShowLoyaltyProgrammeCommand rather
 * than navigating, so the registered user command processor handles it.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.UI.Subscription.Command;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ShowLoyaltyProgrammeResolver : DeepLinkMessageResolverBase<ShowLoyaltyProgrammeDeepLinkMessage>
    {
        private readonly IAppCommandDispatcher commandDispatcher;

        /// <summary>
        /// A null dispatcher throws here, so Resolve can dispatch without checks.
        /// </summary>
        public ShowLoyaltyProgrammeResolver(IAppCommandDispatcher commandDispatcher)
        {
            this.commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
        }

        protected override void Resolve(ShowLoyaltyProgrammeDeepLinkMessage message)
        {
            commandDispatcher.Dispatch(new ShowLoyaltyProgrammeCommand());
        }
    }
}
