/*
 * Builds the form fields of OAuth token requests for four cases: password sign-in, refresh, and
 * exchange of an Apple ID token or a Facebook access token. Each public method passes its grant
 * type and its extra key/value pairs to Create. Create first writes grant_type, client_id and
 * client_secret and then the caller's pairs. The client credentials come through
 * IClientSecretContainer; its default implementation reads them from AppConfig.
 */
using System.Collections.Generic;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Auth
{
    /// <summary>
    /// The form fields of one token request.
    /// </summary>
    public class OauthTokenOperationData
    {
        public Dictionary<string, string> Fields { get; } = new Dictionary<string, string>();
    }

    public interface IOauthTokenOperationDataFactory
    {
        OauthTokenOperationData CreatePasswordOperationData(string email, string password);
        OauthTokenOperationData CreateRefreshTokenOperationData(string refreshToken);
        OauthTokenOperationData CreateExchangeAppleTokenOperationData(byte[] appleIdToken, string rawNonce);
        OauthTokenOperationData CreateExchangeFacebookTokenOperationData(string facebookAccessToken);
    }

    public class OauthTokenOperationDataFactory : IOauthTokenOperationDataFactory
    {
        /// <summary>
        /// Grant type shared by the Apple and Facebook requests; their subject_token_type field
        /// tells them apart.
        /// </summary>
        private const string TokenExchangeGrant = "urn:ietf:params:oauth:grant-type:token-exchange";
        private readonly IClientSecretContainer clientSecretContainer;

        public OauthTokenOperationDataFactory(IClientSecretContainer clientSecretContainer)
        {
            this.clientSecretContainer = clientSecretContainer;
        }

        public OauthTokenOperationData CreatePasswordOperationData(string email, string password) =>
            Create("password", ("username", email), ("password", password));

        public OauthTokenOperationData CreateRefreshTokenOperationData(string refreshToken) =>
            Create("refresh_token", ("refresh_token", refreshToken));

        public OauthTokenOperationData CreateExchangeAppleTokenOperationData(byte[] appleIdToken, string rawNonce) =>
            Create(TokenExchangeGrant, ("subject_token", System.Text.Encoding.UTF8.GetString(appleIdToken)),
                ("subject_token_type", "apple"), ("nonce", rawNonce));

        public OauthTokenOperationData CreateExchangeFacebookTokenOperationData(string facebookAccessToken) =>
            Create(TokenExchangeGrant, ("subject_token", facebookAccessToken), ("subject_token_type", "facebook"));

        private OauthTokenOperationData Create(string grantType, params (string Key, string Value)[] fields)
        {
            var data = new OauthTokenOperationData();
            data.Fields["grant_type"] = grantType;
            data.Fields["client_id"] = clientSecretContainer.ClientId;
            data.Fields["client_secret"] = clientSecretContainer.ClientSecret;
            // The pairs are written after the common fields, so a pair with the same key replaces
            // a common one, and a later duplicate replaces an earlier one.
            foreach (var (key, value) in fields)
                data.Fields[key] = value;
            return data;
        }
    }

    public interface IClientSecretContainer
    {
        string ClientId { get; }
        string ClientSecret { get; }
    }

    public class ClientSecretContainer : IClientSecretContainer
    {
        /// <summary>
        /// Read from AppConfig on every access rather than captured when the container is built.
        /// </summary>
        public string ClientId => AppConfig.ClientId;
        public string ClientSecret => AppConfig.ClientSecret;
    }
}
