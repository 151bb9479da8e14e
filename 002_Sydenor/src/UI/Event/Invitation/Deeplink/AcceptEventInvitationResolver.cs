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
using Sydenor.Backend.Event.Invitation.Model;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Event.Invitation.Deeplink
{
    /// <summary>
    /// Handles an accept-invitation deep link by registering for the invited event and then closing
    /// open invitation and event detail screens.
    /// </summary>
    public class AcceptEventInvitationResolver : DeepLinkMessageResolverBase<AcceptEventInvitationDeepLinkMessage>
    {
        private readonly IEventManager eventManager;

        public AcceptEventInvitationResolver(IEventManager eventManager)
        {
            this.eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
        }

        /// <summary>
        /// Runs as fire and forget. Failures are logged inside the task, because nothing awaits it.
        /// </summary>
        protected override void Resolve(AcceptEventInvitationDeepLinkMessage message)
        {
            // ReSharper disable once UnusedVariable
            TryAcceptEventInvitation(message.EventInvitationId).AsyncCall();
        }

        private async Task TryAcceptEventInvitation(string invitationId)
        {
            try
            {
                // First accept the invitation, then navigate and close other optional screens that may have been opened.
                // Inverted behavior, where navigation was first then invitation accept caused unwanted behavior,
                // where after accepting an invitation, other invitation screen was displayed (e.g. if another was opened behind).
                EventInvitationDetail invitationDetail =
                    await eventManager.GetEventInvitationDetailAsync(invitationId, force: true);
                // The invitation id is passed as the invitation token. The event id comes from
                // fresh, uncached detail data.
                await eventManager.RegisterAsync(invitationDetail.Event.Id, passphrase: null, invitationId: invitationId);

                // Screens are removed only after registration succeeds. If an earlier step throws,
                // every screen stays open.
                Screens.Remove(s =>
                    s is SimpleContentScreen simpleContentScreen &&
                    (simpleContentScreen.Address is EventInvitationDetailScreenAddress ||
                     simpleContentScreen.Address is EventDetailScreenAddress),
                    $"{nameof(EventInvitationDetailScreenAddress)} or {nameof(EventDetailScreenAddress)}");
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to process {Deeplink}: {Message}", nameof(AcceptEventInvitationDeepLinkMessage), e.Message);
            }
        }

        private static readonly ILogger Log = SydenorLogger.GetLogger();
    }
}
