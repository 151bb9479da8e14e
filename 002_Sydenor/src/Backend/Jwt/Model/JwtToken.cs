/*
 * Holds a split token and the options for verifying or writing one. JwtToken reads its expiry and
 * not-before times from the decoded payload on every access. The setup classes default to HS256,
 * and verification also checks lifetime by default.
 */
using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Jwt.Model
{
    /// <summary>
    /// A token split into its parts; Header and Payload hold the decoded JSON values.
    /// </summary>
    public class JwtToken
    {
        public string RawHeader { get; set; }
        public string RawPayload { get; set; }
        public byte[] Signature { get; set; }
        public IDictionary<string, object> Header { get; set; }
        public IDictionary<string, object> Payload { get; set; }

        public DateTime? ExpiresUtc => ReadTime(JwtConstants.ExpiredClaim);
        public DateTime? NotBeforeUtc => ReadTime(JwtConstants.NotBeforeClaim);

        /// <summary>
        /// Any value whose string form parses as a long counts as seconds since the Unix epoch, so
        /// 60 gives one minute past it. A value such as 1.5 fails to parse and reads as if the
        /// claim were missing.
        /// </summary>
        private DateTime? ReadTime(string claim) =>
            Payload != null && Payload.TryGetValue(claim, out var value) && value != null &&
            long.TryParse(value.ToString(), out var seconds)
                ? DateTimeOffset.FromUnixTimeSeconds(seconds).UtcDateTime
                : null;
    }

    public class JwtTokenVerified
    {
        public JwtToken Token { get; set; }
        public bool IsVerified { get; set; }
    }

    public class JwtTokenVerificationSetup
    {
        public JwtHashAlgorithm Algorithm { get; set; } = JwtHashAlgorithm.HS256;
        public bool ValidateLifetime { get; set; } = true;
        public string ValidIssuer { get; set; }
        public string ValidAudience { get; set; }
        /// <summary>
        /// The default is taken when the setup object is created, so a setup that is kept and
        /// reused checks against that earlier moment.
        /// </summary>
        public DateTime NowUtc { get; set; } = DateTime.UtcNow;
    }

    public class JwtTokenSetup
    {
        public JwtHashAlgorithm Algorithm { get; set; } = JwtHashAlgorithm.HS256;
        public string Issuer { get; set; }
        public string Audience { get; set; }
        public DateTime? NotBeforeUtc { get; set; }
        public DateTime? ExpiresUtc { get; set; }
    }
}
