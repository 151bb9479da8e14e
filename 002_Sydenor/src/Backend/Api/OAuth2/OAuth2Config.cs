/*
 * Mutable settings for an OAuth2 server address, token path, client credentials and scope.
 */
using System;

namespace Sydenor.Backend.Api.OAuth2
{
    public class OAuth2Config
    {
        public Uri ServerUri;

        public string AccessTokenUri;

        public string ClientId;

        public string ClientSecret;

        public string Scope;
    }
}
