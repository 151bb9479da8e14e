/*
 * Handles the teleport-to-friend deep link by looking up the friend and dispatching a teleport
 * command, or showing a warning toast when the lookup gives nothing usable. The constructor
 * requires both the dispatcher and the friend manager.
 */
using System;
using Sydenor.Backend.Friend;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Sys.AppCommand;
using Sydenor.UI.Common.Styles;
using Sydenor.Backend.Translation;
using Sydenor.UI.Sys.UserDeepLink;
using Sydenor.Backend.Training.Command;
using Sydenor.UI.Training.Command;
using Sydenor.UI.UIToolkit.Toasts;

namespace Sydenor.UI.Friend.DeepLink
{
    public class TeleportToFriendResolver : DeepLinkMessageResolverBase<TeleportToFriendDeepLinkMessage>
    {
        private readonly IAppCommandDispatcher commandDispatcher;
        private readonly IFriendManager friendManager;

        public TeleportToFriendResolver(IAppCommandDispatcher commandDispatcher, IFriendManager friendManager)
        {
            this.commandDispatcher = commandDispatcher ?? throw new ArgumentNullException(nameof(commandDispatcher));
            this.friendManager = friendManager ?? throw new ArgumentNullException(nameof(friendManager));
        }

        /// <summary>
        /// The friend is fetched by the message's UID; a null result or a missing route id ends
        /// with the toast instead of a teleport.
        /// </summary>
        protected override async void Resolve(TeleportToFriendDeepLinkMessage message)
        {
            var friendData = await this.friendManager.GetFriendAsync(message.FirebaseUID);
            if (!HasValidData(friendData))
            {
                new Toast(I18n.Get("DeeplinkTeleportToFriendFailedMessage"), ToastStyle.Warning)
                    .Show();
                return;
            }
            
            var routeId = friendData.OnlineState.RouteId ?? default;
            var eventId = friendData.OnlineState.EventId;

            // A friend who is in an event gets the three-argument command carrying the event id;
            // otherwise only the route id is sent.
            if (string.IsNullOrEmpty(friendData.OnlineState.EventId))
            {
                this.commandDispatcher.Dispatch(new TeleportToFriendCommand(message.FirebaseUID, routeId));
            }
            else
            {
                this.commandDispatcher.Dispatch(new TeleportToFriendCommand(message.FirebaseUID, routeId, eventId));
            }
        }

        /// <summary>
        /// Data counts as valid when the friend exists and their online state has a route id.
        /// </summary>
        private bool HasValidData(Backend.Friend.Model.FriendData friendData)
        {
            if (friendData == null)
            {
                return false;
            }

            if (friendData.OnlineState.RouteId == null)
            {
                return false;
            }

            return true;
        }
    }
}
