/*
 * Gets a Facebook access token by showing an in-app browser screen and waiting for it to report
 * back. SignInWithFacebookAsync creates the screen, hooks its token and cancel events, pushes it
 * on the screen stack and awaits the base class's Result task. Either event ends in SetResult,
 * which closes the screen if it is still alive and then passes the result on to the base class.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Login.LoginFacebookWebBrowser;
using PeldaRia.Logging;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.Backend.Auth.AuthProvider.Facebook
{
    public class BrowserFacebookAuthProvider : BaseFacebookAuthProvider, IFacebookAuthProvider
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();
        private readonly ScreenStack screensController;
        private FacebookOAuthProviderWebScreen facebookWebBrowserScreen;

        /// <summary>
        /// Debug lines need both NLog debug level and the DebugUserAuth setting.
        /// </summary>
        private static bool IsDebugLoggingEnabled => Log.IsDebugEnabled && AppConfig.DebugUserAuth;

        public BrowserFacebookAuthProvider(ScreenStack screensController)
        {
            this.screensController = screensController;
        }
        
        public async Task<FacebookAuthResult> SignInWithFacebookAsync()
        {
            if (IsDebugLoggingEnabled)
            {
                Log.Debug("Try to obtain facebook access token by browser");
            }
            
            facebookWebBrowserScreen = UIScreen.CreateScreen<FacebookOAuthProviderWebScreen, FacebookOAuthProviderWebScreen,
                FacebookOAuthProviderWebScreen, FacebookOAuthProviderWebScreen>();
            // The screen is kept in a field so SetResult can close it whichever event fires.
            facebookWebBrowserScreen.ScreenController.AccessTokenProvidedEvent += ScreenControllerOnAccessTokenProvidedEvent;
            facebookWebBrowserScreen.UserCanceledEvent += FacebookWebBrowserScreenOnUserCanceledEvent;
            screensController.Push(facebookWebBrowserScreen);
            
            return await Result.Task;
        }

        /// <summary>
        /// Cancelling yields a FacebookAuthResult built without a token.
        /// </summary>
        private void FacebookWebBrowserScreenOnUserCanceledEvent(object sender, EventArgs e)
        {
            SetResult(new FacebookAuthResult());
        }

        /// <summary>
        /// A null token or one with HasError is reported like a cancel, with an empty result; only
        /// a token without errors passes its AccessToken on.
        /// </summary>
        private void ScreenControllerOnAccessTokenProvidedEvent(object sender, FacebookProviderToken e)
        {
            if (e == null || e.HasError)
            {
                SetResult(new FacebookAuthResult());
            }
            else
            {
                SetResult(new FacebookAuthResult(e.AccessToken));
            }
        }

        protected override void SetResult(FacebookAuthResult authResult)
        {
            if (IsDebugLoggingEnabled)
            {
                Log.Debug("Facebook access token was obtained with result: {Success}", authResult?.Success);
            }
            
            // Skips Close when no screen was created or it is already destroyed.
            if (facebookWebBrowserScreen != null && !facebookWebBrowserScreen.IsDestroyed())
            {
                facebookWebBrowserScreen.Close();
            }
            
            base.SetResult(authResult);
        }
    }
}
