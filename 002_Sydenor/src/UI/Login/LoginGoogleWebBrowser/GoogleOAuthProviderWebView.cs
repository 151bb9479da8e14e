/*
 * Runs Google's authorization-code login with a PKCE challenge inside the shared OAuth web view.
 * Each BuildRequestedLoginUrl call makes a fresh state and code verifier and sends a SHA-256
 * challenge of the verifier. IsExpectedRedirectUri spots the redirect by prefix, and
 * ExtractProviderToken checks the returned query before exchanging the code for tokens through
 * GoogleTokenRequest. state and codeVerifier are shared between building and extraction, so a
 * response is checked only against the most recently built URL.
 */
using PeldaRia.UI;
using System;
using Sydenor.UI.Event.Content;
using Sydenor.UI.Event.Common;
using Sydenor.UI.Common.Factories;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.Formatting;
using UnityEngine.UI;
using UnityEngine;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Sys.OAuthProviders;
using PeldaRia.Utils;
using Sydenor.Backend.Settings;
using Sydenor.Backend.GoogleOAuthProvider;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace Sydenor.UI.Login.LoginGoogleWebBrowser
{
    public class GoogleOAuthProviderWebView : OAuthProviderWebView<GoogleProviderToken>
    {
  		private const string AuthorizedRedirectURI = "https://auth-handler.example/__/auth/handler";

		private const string AuthorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth";

        /// <summary>
        /// The state and code verifier are set by BuildRequestedLoginUrl and read by
        /// ExtractProviderToken and the code exchange.
        /// </summary>
        string state;
        string codeVerifier;
        string clientID;
        string clientSecret;

        public void InitRequestParams(string clientID, string clientSecret)
        {
            this.clientID = clientID;
            this.clientSecret = clientSecret;

            InitRequestParams();
        }

        protected override string BuildRequestedLoginUrl()
        {
            if (string.IsNullOrEmpty(clientID) || string.IsNullOrEmpty(clientSecret))
            {
                return null;
            }

            // 32 random bytes encode to 43 base64url characters once the single padding character
            // is removed.
            state = RandomDataBase64url(32);
            codeVerifier = RandomDataBase64url(32);

            // The challenge is base64url(SHA-256(ASCII verifier)), which matches the S256 method
            // named in the URL.
            var chalenge = Base64urlencodeNoPadding(Sha256(codeVerifier));

            // Creates the OAuth 2.0 authorization request.
            return $"{AuthorizationEndpoint}?response_type=code" +
                    "&scope=openid" +
                    $"&redirect_uri={Uri.EscapeDataString(AuthorizedRedirectURI)}" +
                    $"&client_id={clientID}" +
                    $"&state={state}" +
                    $"&code_challenge={chalenge}" +
                    "&code_challenge_method=S256";
        }

        protected override GoogleProviderToken ExtractProviderToken(Uri uri)
        {
            Dictionary<string, string> dd = ParseQueryString(uri);

            string error;

            dd.TryGetValue("error", out error);

            if (!string.IsNullOrEmpty(error))
            {
                return new GoogleProviderToken { Error = Uri.UnescapeDataString(error) };
            }

            string code;
            dd.TryGetValue("code", out code);
            
            string stateReceived;
            dd.TryGetValue("state", out stateReceived);

            // A response without both code and state becomes an error that includes the raw query.
            if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(stateReceived))
            {
                return new GoogleProviderToken { Error = "Malformed authorization response. " + uri.Query };
            }

            // Only the latest state is kept, so a response to an earlier login URL fails here.
            if (stateReceived != state)
            {
                return new GoogleProviderToken { Error = "Received request with invalid state (" + stateReceived + ")" };
            }

            // This blocks the calling thread until the exchange finishes, and an exception from
            // the exchange comes out of GetResult.
            return Task.Run(() => PerformCodeExchange(code, codeVerifier, AuthorizedRedirectURI)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The match is a case-insensitive prefix test on the original string, so any query after
        /// the handler path is accepted.
        /// </summary>
        protected override bool IsExpectedRedirectUri(Uri uri) => uri != null && uri.OriginalString.StartsWith(AuthorizedRedirectURI, StringComparison.OrdinalIgnoreCase);

        private async Task<GoogleProviderToken> PerformCodeExchange(string code, string codeVerifier, string redirectURI)
        {
            GoogleTokenRequest pp = new GoogleTokenRequest(code, codeVerifier, redirectURI, clientID, clientSecret);

            var res = await pp.SendAsync(CancellationToken.None);

            string accessToken;
            // Keys missing from the exchange response leave the matching token fields null.
            res.TryGetValue("access_token", out accessToken);
            
            string idToken; 
            res.TryGetValue("id_token", out idToken);


            var token = new GoogleProviderToken
            {
                AccessToken = accessToken,
                IdToken = idToken
            };

            return token;
        }

        /// <summary>
        /// "?code=a&amp;state=b" becomes {code: a, state: b}. A segment without '=' maps to null,
        /// and values are not unescaped here. A repeated key makes ToDictionary throw, and an empty
        /// Query makes Substring(1) throw.
        /// </summary>
        private static Dictionary<string, string> ParseQueryString(Uri uri)
            => uri.Query
                .Substring(1) // remove leading '?'
                .Split('&')
                .Select(q => q.Split('='))
                .ToDictionary(keySelector: q => q.FirstOrDefault(), elementSelector: q => q.Skip(1).FirstOrDefault());

        private static byte[] Sha256(string inputStirng)
        {
            // ASCII is enough because the verifier holds only base64url characters.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(inputStirng);
            var sha256 = new System.Security.Cryptography.SHA256Managed();
            return sha256.ComputeHash(bytes);
        }

        private static string RandomDataBase64url(uint length)
        {
            var rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            // length is the number of random bytes before encoding, not the length of the
            // resulting string.
            var bytes = new byte[length];
            rng.GetBytes(bytes);
            return Base64urlencodeNoPadding(bytes);
        }

        /// <summary>
        /// For example, the bytes FB FF encode to "+/8=" and come out as "-_8".
        /// </summary>
        private static string Base64urlencodeNoPadding(byte[] buffer)
        {
            string base64 = Convert.ToBase64String(buffer);
            // Converts base64 to base64url.
            return base64.Replace("+", "-").Replace("/", "_").Replace("=", "");
        }
    }
}
