/*
 * A Google token type that adds the ID token returned by the code exchange to OAuthProviderToken.
 */
using UnityEngine.UI;
using Sydenor.Backend.Utils;
using Sydenor.UI.Sys.OAuthProviders;

namespace Sydenor.UI.Login.LoginGoogleWebBrowser
{
    public class GoogleProviderToken : OAuthProviderToken
    {
        public string IdToken { get; set; }
    }
}
