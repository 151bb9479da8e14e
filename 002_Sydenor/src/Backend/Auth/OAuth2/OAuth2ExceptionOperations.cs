/*
 * Helpers for bearer-token OAuth: an exception type, setting the Authorization header, and
 * spotting an invalid-token reply.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Sydenor.Backend.Auth.OAuth2
{
    [Obsolete("Can be removed after API manager, OAuth2Client and VTAPI kill")]
    public class OAuth2Exception : Exception
    {
        public OAuth2Exception(string message) : base(message) { }
    }

    [Obsolete("Can be removed after API manager, OAuth2Client and VTAPI kill")]
    public static class OAuth2Operations
    {
        public static void SetBearerToken(HttpRequestMessage request, string token)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        
        /// <summary>
        /// True only for a 401 whose body contains the quoted string "invalid_token", e.g.
        /// {"error":"invalid_token"}; the quotes keep longer values such as "invalid_token_x" from
        /// matching.
        /// </summary>
        public static async Task<bool> IsResponseInvalidToken(HttpResponseMessage response)
        {
            if (response.StatusCode != System.Net.HttpStatusCode.Unauthorized || response.Content == null)
            {
                return false;
            }

            var responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return responseBody != null && responseBody.Contains("\"invalid_token\"");
        }
    }
}
