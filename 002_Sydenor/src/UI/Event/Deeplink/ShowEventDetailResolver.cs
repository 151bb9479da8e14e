using System;
using System.Threading.Tasks;
using NLog;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Sys.UserDeepLink;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Event;
using Sydenor.Backend.Event.Content;
using Sydenor.Backend.Event.Deeplink;
using PeldaRia.Logging;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Event.Deeplink
{
    /// <summary>
    /// Handles a deep link that opens an event's detail screen on top of the dashboard's event tab.
    /// </summary>
    public class ShowEventDetailResolver : DeepLinkMessageResolverBase<ShowEventDetailDeepLinkMessage>
    {
        private readonly IEventManager eventManager;

        public ShowEventDetailResolver(IEventManager eventManager)
        {
            this.eventManager = eventManager ?? throw new ArgumentNullException(nameof(eventManager));
        }

        protected override void Resolve(ShowEventDetailDeepLinkMessage message)
        {
            // ReSharper disable once UnusedVariable
            TryNavigateToEventDetail(message.EventSessionId).AsyncCall();
        }

        private async Task TryNavigateToEventDetail(string eventSessionId)
        {
            try
            {
                // First open detail, then navigate and close other optional screens that may have been opened.
                // Inverted behavior, where navigation was first then open detail caused unwanted behavior,
                // where after opening event detail, other optional screen was still active (e.g. if other was opened behind).
                await eventManager.GetEventDetailAsync(eventSessionId, force: true);

                // The dashboard's event tab is opened first, so the detail screen stacks above it.
                Screens.NavigateTo(new DashboardScreenAddress(DashboardScreenTab.EventTab));
                Screens.NavigateTo(new EventDetailScreenAddress(eventSessionId));
            }
            catch (Exception e)
            {
                Log.Warn(e, "Failed to process {Deeplink}: {Message}", nameof(ShowEventDetailDeepLinkMessage), e.Message);
            }
        }

        private static readonly ILogger Log = SydenorLogger.GetLogger();
    }
}
