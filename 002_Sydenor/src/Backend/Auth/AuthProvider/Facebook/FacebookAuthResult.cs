/*
 * Holds the result of a Facebook sign-in, plus a base class that lets derived providers complete
 * one awaitable result. The parameterless constructor means failure with an empty token.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Auth.AuthProvider.Facebook
{
    public class FacebookAuthResult
    {
        public bool Success { get; }
        public string AccessToken { get; }

        public FacebookAuthResult() : this(false, string.Empty)
        {
        }

        public FacebookAuthResult(string accessToken) : this(true, accessToken)
        {
        }

        public FacebookAuthResult(bool success, string accessToken)
        {
            Success = success;
            AccessToken = accessToken;
        }
    }

    public class BaseFacebookAuthProvider
    {
        protected TaskCompletionSource<FacebookAuthResult> Result { get; }

        public BaseFacebookAuthProvider()
        {
            Result = new TaskCompletionSource<FacebookAuthResult>();
        }

        /// <summary>
        /// TaskCompletionSource.SetResult throws once the task is already complete, so each
        /// provider instance can deliver only one result.
        /// </summary>
        protected virtual void SetResult(FacebookAuthResult authResult)
        {
            Result.SetResult(authResult);
        }
    }
}
