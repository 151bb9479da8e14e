/*
 * Deep-link message for the "show-friends" host action; the base class receives that action
 * together with the incoming URI.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Friend.DeepLink
{
    public class ShowFriendsDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        public const string UriHostAction = "show-friends";

        public ShowFriendsDeepLinkMessage(Uri uri)
            : base(UriHostAction, uri) { }
    }
}
