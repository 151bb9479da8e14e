/*
 * Handles the accept-friend-request deep link by passing its request id to the friend manager.
 * Resolve starts the call without awaiting it, and any exception from the manager is caught and
 * logged as a warning, so a failed accept never reaches the deep-link caller.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Friend;
using Sydenor.Backend.Friend.Request.Deeplink;
using Sydenor.UI.Sys.UserDeepLink;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Friend.Request.Deeplink
{
    public class AcceptFriendRequestResolver : DeepLinkMessageResolverBase<AcceptFriendRequestDeepLinkMessage>
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();
        
        private readonly IFriendManager friendManager;
        
        public AcceptFriendRequestResolver(IFriendManager friendManager)
        {
            // A missing manager fails at construction rather than at the first deep link.
            this.friendManager = friendManager ?? throw new ArgumentNullException(nameof(friendManager));
        }

        protected override void Resolve(AcceptFriendRequestDeepLinkMessage message)
        {
            TryAcceptFriendRequest(message.FriendRequestId).AsyncCall();
        }

        private async Task TryAcceptFriendRequest(string requestId)
        {
            try
            {
                await friendManager.AcceptFriendRequest(requestId);
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to process {Deeplink}: {Message}", nameof(AcceptFriendRequestResolver), e.Message);
            }
        }
    }
}
