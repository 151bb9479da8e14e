/*
 * Passes Facebook tokens from the web view on to subscribers. The screen wires the view's token
 * event to AccessTokenProvidedEventViewHandling, which raises the weak AccessTokenProvidedEvent.
 */
using System;
using PeldaRia.Utils;
using Sydenor.UI.Common.Screens;

namespace Sydenor.UI.Login.LoginFacebookWebBrowser
{
    public class FacebookOAuthProviderScreenController : AppScreenController
    {
        private WeakEvent<EventHandler<FacebookProviderToken>> accessTokenProvidedEvent;

        public event EventHandler<FacebookProviderToken> AccessTokenProvidedEvent
        {
            add
            {
                accessTokenProvidedEvent += value;
            }
            remove
            {
                accessTokenProvidedEvent -= value;
            }
        }

        public void AccessTokenProvidedEventViewHandling(object sender, FacebookProviderToken e)
        {
            // Subscribers receive this controller as the sender, not the view that raised the
            // original event.
            ExceptionUtils.SafeInvoke(accessTokenProvidedEvent, new object[] { this, e }, log);
        }
    }
}
