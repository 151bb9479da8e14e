/*
 * Reports a screen view to analytics and sets the crash-handler screen name whenever the overlay's
 * address changes. This happens only while the component is active and enabled and its overlay
 * screen is on top. The overlay screen is fetched in Awake from the same game object.
 */
using Sydenor.UI.Common.Content.Screens;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;

namespace Sydenor.UI.Common.Dialog
{
    public class OverlayScreenController : AppScreenController
    {
        private OverlayScreenWithNavigation screen;

        protected override void Awake()
        {
            base.Awake();

            this.screen = this.GetComponent<OverlayScreenWithNavigation>();
        }

        public void OnAddressChanged()
        {
            if (isActiveAndEnabled && this.screen.IsOnTop)
            {
                this.SendScreenViewAnalytics();
                
                SetCrashHandlerScreenName();
            }
        }

        protected override void SendScreenViewAnalytics()
        {
            this.uiAnalyticsManager.SendScreenView(this.screen.AnalyticPath);
        }

        /// <summary>
        /// Sets nothing when the screen is not addressable or has no address yet.
        /// </summary>
        private void SetCrashHandlerScreenName()
        {
            if (this.screen is not IAddressableScreen addressableScreen)
            {
                return;
            }

            if (addressableScreen.Address == null)
            {
                return;
            }

            SetCrashHandlerScreenName(addressableScreen.Address.ToString());
        }
    }
}
