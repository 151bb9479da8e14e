using Sydenor.Backend.Jwt.Model;

namespace Sydenor.Backend.Jwt
{
    public interface IJwtTokenDataProvider
    {
        /// <summary>
        /// Return a decoded not verified jwt token
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        JwtToken Decode(string token);

        /// <summary>
        /// Return a verified token without check (decoded) data
        /// </summary>
        /// <param name="token"></param>
        /// <param name="key"></param>
        /// <param name="verificationSetup"></param>
        /// <returns></returns>
        JwtTokenVerified Verify(JwtToken token, object key, JwtTokenVerificationSetup verificationSetup);

        /// <summary>
        /// Return a decoded and verified jwt token
        /// Caution: Possible data has been overwritten by parameters set on decode step.
        /// Better to parse only signed data instead.
        /// </summary>
        /// <param name="token"></param>
        /// <param name="key"></param>
        /// <param name="verificationSetup"></param>
        /// <returns></returns>
        JwtTokenVerified DecodeAndVerify(string token, object key, JwtTokenVerificationSetup verificationSetup);
    }
}
