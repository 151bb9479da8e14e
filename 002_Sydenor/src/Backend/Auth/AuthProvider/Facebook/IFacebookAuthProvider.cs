/*
 * Declares one asynchronous Facebook sign-in call yielding a FacebookAuthResult.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Auth.AuthProvider.Facebook
{
    public interface IFacebookAuthProvider
    {
        Task<FacebookAuthResult> SignInWithFacebookAsync();
    }
}
