/*
 * The two JWT signing algorithms offered: HMAC with SHA-256 and RSA with SHA-256.
 */
namespace Sydenor.Backend.Jwt.Model
{
    public enum JwtHashAlgorithm
    {
        HS256,
        RS256
    }
}
