/*
 * Trades an OAuth authorization code for tokens. It posts a form-encoded body to the fixed token
 * endpoint on the service request queue. The JSON reply is flattened into a dictionary of strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson;

namespace Sydenor.Backend.GoogleOAuthProvider
{
    public class GoogleTokenRequest : HttpDataRequestBase<IDictionary<string, string>>
    {
        private static Uri TokenRequestURI = new Uri("https://www.googleapis.com/oauth2/v4/token");
        public string TokenRequestBody { get; }

        public GoogleTokenRequest(string code, string codeVerifier, string redirectURI, string clientID, string clientSecret)
            : base(System.Net.Http.HttpMethod.Post, TokenRequestURI, QueueId.ServiceRequests, "application/x-www-form-urlencoded")
        {
            // Only the redirect URI is percent-escaped; the code, client ID, verifier and secret
            // are inserted as given. Scope is sent empty and the grant type is fixed to
            // authorization_code.
            TokenRequestBody = string.Format("code={0}&redirect_uri={1}&client_id={2}&code_verifier={3}&client_secret={4}&scope=&grant_type=authorization_code", 
                code, Uri.EscapeDataString(redirectURI), clientID, codeVerifier, clientSecret);
        }

        protected override IDictionary<string, string> ParseResult(string responseStr)
        {
            // Each value is turned into text with ToString, and null values stay null in the
            // result.
            return JsonUtils.ToObject<IDictionary<string, object>>(responseStr).ToDictionary(x => x.Key, x => x.Value?.ToString());
        }

        protected override string GetRequestContentBody()
        {
            return TokenRequestBody;
        }
    }
}
