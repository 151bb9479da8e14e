/*
 * Shared base for deep links that act on a friend request. It reads the friend-request-id query
 * parameter from the URI after the base class has handled the host action.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Friend.Request.Deeplink
{
    public abstract class FriendRequestDeepLinkMessage : BaseSydenorDeepLinkMessage
    {
        private const string FriendRequestIdParameterCaption = "friend-request-id";
        public string FriendRequestId { get; }

        protected FriendRequestDeepLinkMessage(string uriHostAction, Uri uri)
            : base(uriHostAction, uri)
        {
            var queryParameters = ParseParametersFromUri(uri);

            // Construction fails with ArgumentException when the parameter is absent, so no
            // instance exists without it. The error names the URI host and the full original URL.
            if (!TryGetParameter(queryParameters, FriendRequestIdParameterCaption, out var friendRequestId))
            {
                throw new ArgumentException(
                    "Cannot process deeplink: '" + uri.Host +
                    "'.Missing parameter: 'friend-request-id' in the url: " + uri.OriginalString
                );
            }

            FriendRequestId = friendRequestId;
        }
    }
}
