/*
 * Deep-link message for the "accept-friend-request" action; the base class extracts the friend
 * request ID and requires it.
 */
using System;

namespace Sydenor.Backend.Friend.Request.Deeplink
{
    public class AcceptFriendRequestDeepLinkMessage : FriendRequestDeepLinkMessage
    {
        public const string UriHostAction = "accept-friend-request";

        public AcceptFriendRequestDeepLinkMessage(Uri uri)
            : base(UriHostAction, uri) { }
    }
}
