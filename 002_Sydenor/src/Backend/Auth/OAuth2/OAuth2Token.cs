using System.Text.Json.Serialization;

namespace Sydenor.Backend.Auth.OAuth2
{
    /// <summary>
    /// The token server's answer.
    /// </summary>
    public class OAuth2Token
    {
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; }

        [JsonPropertyName("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Seconds the access token lives.
        /// </summary>
        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonPropertyName("token_type")]
        public string TokenType { get; set; }
    }

    /// <summary>
    /// The server refused the credentials or the token; Code tells why (e.g. INVALID_PASSWORD).
    /// </summary>
    public class OAuth2InvalidGrantException : OAuth2Exception
    {
        public string Code { get; }

        public OAuth2InvalidGrantException(string code, string message = null) : base(message ?? code)
        {
            Code = code;
        }
    }

    /// <summary>
    /// The server refused this app's client id or secret, e.g. for a version it no longer serves.
    /// </summary>
    public class OAuth2InvalidClientException : OAuth2Exception
    {
        public OAuth2InvalidClientException(string message) : base(message)
        {
        }
    }
}
