/*
 * Holds the outcome of an Apple sign-in attempt and the nonce pair used for it. AppleAuthResult
 * carries the tokens and raw nonce on success, while AppleLoginSessionNonce pairs the hashed nonce
 * sent to Apple with the raw one kept for later use.
 */
namespace Sydenor.Backend.Auth.AuthProvider.Apple
{
    public class AppleAuthResult
    {
        public byte[] IdentityToken { get; }
        public byte[] AuthorizationCode { get; }
        public string RawNonce { get; }
        public SignInWithAppleStatus Status { get; }

        public AppleAuthResult(byte[] identityToken, byte[] authorizationCode, string rawNonce, SignInWithAppleStatus status = SignInWithAppleStatus.Success)
        {
            IdentityToken = identityToken;
            AuthorizationCode = authorizationCode;
            RawNonce = rawNonce;
            Status = status;
        }

        /// <summary>
        /// Results built this way carry only a status, and every token and nonce field is null.
        /// </summary>
        public AppleAuthResult(SignInWithAppleStatus status)
            : this(identityToken: null, authorizationCode: null, rawNonce: null, status)
        {
        }
    }

    public class AppleLoginSessionNonce
    {
        public string Nonce { get; }
        public string RawNonce { get; }

        public AppleLoginSessionNonce(string nonce, string rawNonce)
        {
            Nonce = nonce;
            RawNonce = rawNonce;
        }
    }
}
