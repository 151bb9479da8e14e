/*
 * Deep-link message for the "reject-friend-request" action; parsing of the required friend request
 * ID is inherited from the base class.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Friend.Request.Deeplink
{
    public class RejectFriendRequestDeepLinkMessage : FriendRequestDeepLinkMessage
    {
        public const string UriHostAction = "reject-friend-request";

        public RejectFriendRequestDeepLinkMessage(Uri uri)
            : base(UriHostAction, uri) { }
    }
}
