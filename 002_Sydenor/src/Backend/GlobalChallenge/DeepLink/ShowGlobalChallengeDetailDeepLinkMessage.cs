/*
 * Represents an incoming deep link whose host action is show-global-challenge, passing that action
 * and the full URI to the shared deep-link message base.
 */
using System;

using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.GlobalChallenge.DeepLink
{
    public class ShowGlobalChallengeDetailDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-global-challenge";

        public ShowGlobalChallengeDetailDeepLinkMessage(Uri uri) : base(UriHostAction, uri)
        {
        }
    }
}
