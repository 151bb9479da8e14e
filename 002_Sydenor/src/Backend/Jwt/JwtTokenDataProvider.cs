/*
 * Reads and writes three-part dot-separated tokens whose header and payload are base64url JSON.
 * Decode splits a token and parses its parts without checking anything. Verify then recomputes the
 * HMAC-SHA256 signature over the raw header and payload text and checks lifetime, issuer and
 * audience. JwtTokenProvider builds the same shape in the other direction. JwtBase64 holds the
 * base64url conversion and signing, which both directions share, so a token this code signs
 * verifies with the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Sydenor.Backend.Jwt.Model;

namespace Sydenor.Backend.Jwt
{
    /// <summary>
    /// Reads tokens of the form header.payload.signature (base64url JSON). Verification knows
    /// HMAC-SHA256 with a string or byte key.
    /// </summary>
    public class JwtTokenDataProvider : IJwtTokenDataProvider
    {
        public JwtToken Decode(string token)
        {
            // A null token, or one with fewer or more than two dots, throws FormatException. Bad
            // base64 also throws FormatException, and bad JSON throws a JsonException from the
            // parser.
            var parts = token?.Split('.');
            if (parts == null || parts.Length != 3)
                throw new FormatException("Not a JWT token");
            return new JwtToken
            {
                RawHeader = parts[0],
                RawPayload = parts[1],
                Signature = JwtBase64.Decode(parts[2]),
                Header = ReadJson(parts[0]),
                Payload = ReadJson(parts[1])
            };
        }

        public JwtTokenVerified Verify(JwtToken token, object key, JwtTokenVerificationSetup setup)
        {
            // Any algorithm other than HS256 fails at once. FixedTimeEquals returns false when the
            // lengths differ and otherwise compares every byte.
            var verified = setup.Algorithm == JwtHashAlgorithm.HS256 &&
                           CryptographicOperations.FixedTimeEquals(JwtBase64.Sign(key, token.RawHeader + "." + token.RawPayload), token.Signature);
            // The expiry is exclusive and not-before is inclusive: a NowUtc equal to the expiry
            // fails, while one equal to not-before passes. A missing claim passes.
            if (setup.ValidateLifetime)
                verified &= (token.ExpiresUtc == null || setup.NowUtc < token.ExpiresUtc) &&
                            (token.NotBeforeUtc == null || setup.NowUtc >= token.NotBeforeUtc);
            // The comparison is ordinal on the claim's string form. An array audience is kept as
            // raw JSON text, so it never equals a single configured string.
            if (setup.ValidIssuer != null)
                verified &= Equals(Claim(token, JwtConstants.IssuerClaim), setup.ValidIssuer);
            if (setup.ValidAudience != null)
                verified &= Equals(Claim(token, JwtConstants.AudienceClaim), setup.ValidAudience);
            return new JwtTokenVerified { Token = token, IsVerified = verified };
        }

        public JwtTokenVerified DecodeAndVerify(string token, object key, JwtTokenVerificationSetup setup) =>
            Verify(Decode(token), key, setup);

        private static string Claim(JwtToken token, string name) =>
            token.Payload.TryGetValue(name, out var value) ? value?.ToString() : null;

        /// <summary>
        /// Each top-level property becomes one dictionary entry; nested objects and arrays stay as
        /// their raw JSON text.
        /// </summary>
        private static IDictionary<string, object> ReadJson(string part)
        {
            using var doc = JsonDocument.Parse(JwtBase64.Decode(part));
            return doc.RootElement.EnumerateObject().ToDictionary(p => p.Name, p => (object)(p.Value.ValueKind switch
            {
                JsonValueKind.String => p.Value.GetString(),
                JsonValueKind.Number => p.Value.TryGetInt64(out var l) ? l : p.Value.GetDouble(),
                JsonValueKind.True => true,
                JsonValueKind.False => false,
                JsonValueKind.Null => null,
                _ => p.Value.GetRawText()
            }));
        }
    }

    /// <summary>
    /// Writes HS256 tokens.
    /// </summary>
    public class JwtTokenProvider : IJwtTokenProvider
    {
        public string Encode(IDictionary<string, object> extraHeaders, IDictionary<string, object> customPayload, JwtTokenSetup setup, object key)
        {
            // Only HS256 can be written; any other algorithm throws before anything is built.
            if (setup.Algorithm != JwtHashAlgorithm.HS256)
                throw new NotSupportedException($"{setup.Algorithm} signing is not supported");
            // The indexer sets alg and typ after the extra headers are copied, so those two always
            // win over caller-supplied values.
            var header = new Dictionary<string, object>(extraHeaders ?? new Dictionary<string, object>())
            {
                [JwtConstants.AlgorithmHeader] = "HS256",
                [JwtConstants.TypeHeader] = JwtConstants.TypeHeaderValue
            };
            var payload = new Dictionary<string, object>(customPayload ?? new Dictionary<string, object>());
            if (setup.Issuer != null) payload[JwtConstants.IssuerClaim] = setup.Issuer;
            if (setup.Audience != null) payload[JwtConstants.AudienceClaim] = setup.Audience;
            // Setup values overwrite same-named custom claims. A DateTime of Kind Utc converts as
            // is; Local and Unspecified values are taken as local time.
            if (setup.NotBeforeUtc != null) payload[JwtConstants.NotBeforeClaim] = new DateTimeOffset(setup.NotBeforeUtc.Value).ToUnixTimeSeconds();
            if (setup.ExpiresUtc != null) payload[JwtConstants.ExpiredClaim] = new DateTimeOffset(setup.ExpiresUtc.Value).ToUnixTimeSeconds();
            // The signature covers the exact encoded text "header.payload", which is also the text
            // Verify rebuilds from the raw parts.
            var unsigned = JwtBase64.Encode(JsonSerializer.SerializeToUtf8Bytes(header)) + "." + JwtBase64.Encode(JsonSerializer.SerializeToUtf8Bytes(payload));
            return unsigned + "." + JwtBase64.Encode(JwtBase64.Sign(key, unsigned));
        }

        public string Encode(IDictionary<string, object> customPayload, JwtTokenSetup setup, object key) =>
            Encode(null, customPayload, setup, key);

        /// <summary>
        /// A JSON round trip turns any object into a dictionary of its serialized properties; the
        /// values are JsonElement, which serialize back unchanged.
        /// </summary>
        public string Encode(object customPayloadObject, JwtTokenSetup setup, object key) =>
            Encode(null, JsonSerializer.Deserialize<Dictionary<string, object>>(JsonSerializer.Serialize(customPayloadObject)), setup, key);
    }

    internal static class JwtBase64
    {
        public static byte[] Decode(string part)
        {
            // The URL-safe characters are mapped back and '=' padding is restored. For example, 6
            // characters give (4 - 6 % 4) % 4 = 2 pad characters, while 8 give 0.
            var s = part.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(s.PadRight(s.Length + (4 - s.Length % 4) % 4, '='));
        }

        public static string Encode(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        public static byte[] Sign(object key, string data)
        {
            // A byte array is used as the key directly; any other key is signed with the UTF-8
            // bytes of its string form.
            var keyBytes = key as byte[] ?? Encoding.UTF8.GetBytes(key?.ToString() ?? string.Empty);
            using var hmac = new HMACSHA256(keyBytes);
            return hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
        }
    }
}
