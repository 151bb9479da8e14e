using System;
using System.Threading.Tasks;
using NLog;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Event;
using Sydenor.Backend.Event.Invitation.Content;
using Sydenor.Backend.Event.Invitation.Deeplink;
using Sydenor.Backend.Event.Content;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Event.Invitation.Deeplink
{
    /// <summary>
    /// Handles a reject-invitation deep link, then closes open invitation and event detail screens.
    /// </summary>
    public class RejectEventInvitationResolver : DeepLinkMessageResolverBase<RejectEventInvitationDeepLinkMessage>
    {
        private readonly IEventManager eventManager;

        public RejectEventInvitationResolver(IEventManager eventManager)
        {
            this.eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
        }

        /// <summary>
        /// Runs as fire and forget. Errors are only logged.
        /// </summary>
        protected override void Resolve(RejectEventInvitationDeepLinkMessage message)
        {
            // ReSharper disable once UnusedVariable
            TryRejectEventInvitation(message.EventInvitationId).AsyncCall();
        }

        private async Task TryRejectEventInvitation(string invitationId)
        {
            try
            {
                // First reject the invitation, then navigate and close other optional screens that may have been opened.
                // Inverted behavior, where navigation was first then invitation reject caused unwanted behavior,
                // where after rejecting an invitation, other invitation screen was displayed (e.g. if another was opened behind).
                await eventManager.RejectInvitationAsync(invitationId);

                // If rejection throws, this step is skipped and the open screens stay.
                Screens.Remove(s =>
                    s is SimpleContentScreen simpleContentScreen &&
                    (simpleContentScreen.Address is EventInvitationDetailScreenAddress ||
                     simpleContentScreen.Address is EventDetailScreenAddress),
                    $"{nameof(EventInvitationDetailScreenAddress)} or {nameof(EventDetailScreenAddress)}");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to process {Deeplink}: {Message}", nameof(RejectEventInvitationDeepLinkMessage), e.Message);
            }
        }

        private static readonly ILogger Log = SydenorLogger.GetLogger();
    }
}
