/*
 * Registers the user to the challenge named in the deep link by passing its ID to the challenge
 * manager.
 */
using System;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class RegisterToChallengeResolver : DeepLinkMessageResolverBase<RegisterToChallengeDeepLinkMessage>
    {
        private IChallengeManager challengeManager;

        public RegisterToChallengeResolver(IChallengeManager challengeManager)
        {
            // The manager is required because every message with an ID reaches it.
            this.challengeManager = challengeManager ?? throw new ArgumentNullException(nameof(challengeManager));
        }

        protected override void Resolve(RegisterToChallengeDeepLinkMessage message)
        {
            // A missing message or an empty challenge ID ends here without error, so the manager
            // never sees an empty ID.
            if (string.IsNullOrEmpty(message?.ChallengeId))
            {
                return;
            }
            challengeManager.RegisterToChallengeAsync(message.ChallengeId);
        }
    }
}
