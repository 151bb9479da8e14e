/*
 * Builds signed JWT strings from a setup and a key, with the payload given as a dictionary or an
 * object, and optionally extra header fields.
 */
using System.Collections.Generic;
using Sydenor.Backend.Jwt.Model;

namespace Sydenor.Backend.Jwt
{
    public interface IJwtTokenProvider
    {
        string Encode(IDictionary<string, object> extraHeaders,
                      IDictionary<string, object> customPayload,
                      JwtTokenSetup setup,
                      object key);
        
        string Encode(IDictionary<string, object> customPayload,
                      JwtTokenSetup setup,
                      object key);

        /// <summary>
        /// Takes the payload as an object instead of a dictionary of claims.
        /// </summary>
        string Encode(object customPayloadObject,
                      JwtTokenSetup setup,
                      object key);
    }
}
