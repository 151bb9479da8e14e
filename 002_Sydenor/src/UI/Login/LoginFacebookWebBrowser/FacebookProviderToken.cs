/*
 * A Facebook-specific token type that adds no members to OAuthProviderToken.
 */
using UnityEngine.UI;
using Sydenor.Backend.Utils;
using Sydenor.UI.Sys.OAuthProviders;

namespace Sydenor.UI.Login.LoginFacebookWebBrowser
{
    public class FacebookProviderToken : OAuthProviderToken
    {
    }
}
