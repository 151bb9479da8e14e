/*
 * Handles the Google web view's token event by logging the error fields and stopping on error, or
 * otherwise logging only whether an access token arrived.
 */
using PeldaRia.Utils;
using Sydenor.UI.Common.Screens;
using Sydenor.Backend.GoogleOAuthProvider;
using Sydenor.Backend.Settings;

namespace Sydenor.UI.Login.LoginGoogleWebBrowser
{
    public class GoogleOAuthProviderScreenController : AppScreenController
    {
        public void AccessTokenProvidedEvent(object sender, GoogleProviderToken e)
        {
            if (e.HasError)
            {
                log.Error("Google login error: {Error}/{ErrorReason}/{ErrorDescription}", e.Error, e.ErrorReason, e.ErrorDescription);
                return;
            }

            log.Debug("Google signin/up success: {Success}", !string.IsNullOrEmpty(e.AccessToken));
        }
    }
}
