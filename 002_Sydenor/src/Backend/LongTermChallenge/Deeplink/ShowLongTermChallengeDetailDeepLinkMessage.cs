/*
 * Deep-link message for the "show-long-term-challenge" host action; it passes that action and the
 * incoming Uri to its base class.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.LongTermChallenge.Deeplink
{
    public class ShowLongTermChallengeDetailDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-long-term-challenge";

        public ShowLongTermChallengeDetailDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
        }
    }
}
