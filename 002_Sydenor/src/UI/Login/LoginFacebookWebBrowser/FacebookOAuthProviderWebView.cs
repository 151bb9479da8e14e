/*
 * Runs Facebook's token-in-fragment login inside the shared OAuth web view. InitRequestParams
 * stores the app id and redirect address, and BuildRequestedLoginUrl builds the dialog URL that
 * asks for a token and its granted scopes. IsExpectedRedirectUri spots the return by path, host
 * and a non-empty fragment, and ExtractProviderToken reads token or error fields out of that
 * fragment. Cookies under the Facebook domain are the ones named for cleaning.
 */
using PeldaRia.UI;
using System;
using Sydenor.UI.Sys.OAuthProviders;
using Sydenor.UI.Event.Content;
using Sydenor.UI.Event.Common;
using Sydenor.UI.Common.Factories;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.Formatting;
using Sydenor.Backend.Event.Model;
using UnityEngine.UI;
using UnityEngine;
using Sydenor.UI.Common.Consts;
using System.Net;

namespace Sydenor.UI.Login.LoginFacebookWebBrowser
{
    public class FacebookOAuthProviderWebView : OAuthProviderWebView<FacebookProviderToken>
    {
        private const string RedirectUri = "https://oauth.example/oauthrequest/facebook";

        private const string CookieDomain = ".facebook.com";

        private string appId;

        private Uri redirectUri;

        protected override string CookieDomainToClean => CookieDomain;

        public void InitRequestParams(string applicationId)
        {
            this.appId = applicationId;
            this.redirectUri = new Uri(RedirectUri);
        }

        protected override string BuildRequestedLoginUrl()
        {
            // Without an app id, for example when InitRequestParams was never called, no login URL
            // is produced.
            if (string.IsNullOrEmpty(appId)) 
            {
                return null;
            }

            // The comma in the scope list is URL-encoded, as it already is in the literal
            // response_type value.
            var scopeValues = WebUtility.UrlEncode("public_profile,email");
            return $"https://www.facebook.com/dialog/oauth" +
                   $"?client_id={appId}" +
                   $"&redirect_uri={redirectUri}" +
                   "&response_type=token%2Cgranted_scopes" +
                   $"&scope={scopeValues}&display=popup";
        }

        protected override FacebookProviderToken ExtractProviderToken(Uri uri)
        {
            // The fragment is split into key=value pairs, and keys other than the four listed are
            // ignored. Error fields are URL-decoded but the access token is kept as received; for
            // example, "#access_token=abc&expires_in=60" yields AccessToken "abc".
            var url = uri.Fragment.Trim(char.Parse("#"));
            var pairs = url.Split(char.Parse("&"));
            var result = new FacebookProviderToken();
            foreach (var pair in pairs)
            {
                var v = pair.Split(char.Parse("="));
                switch (v[0])
                {
                    case "access_token":
                        result.AccessToken = v[1];
                        break;
                    case "error":
                        result.Error = WebUtility.UrlDecode(v[1]);
                        break;
                    case "error_reason":
                        result.ErrorReason = WebUtility.UrlDecode(v[1]);
                        break;
                    case "error_description":
                        result.ErrorDescription = WebUtility.UrlDecode(v[1]);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Scheme and query are not compared. A matching address without a fragment is not treated
        /// as the redirect.
        /// </summary>
        protected override bool IsExpectedRedirectUri(Uri uri)
            => uri.AbsolutePath.Equals(redirectUri.AbsolutePath, StringComparison.OrdinalIgnoreCase)
                && uri.Host.Equals(redirectUri.Host, StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrEmpty(uri.Fragment);
    }
}
