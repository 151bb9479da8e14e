/*
 * Declares one asynchronous Apple sign-in call yielding an AppleAuthResult.
 */
using System.Threading.Tasks;

namespace Sydenor.Backend.Auth.AuthProvider.Apple
{
    public interface IAppleAuthProvider
    {
        Task<AppleAuthResult> SignInWithAppleAsync();
    }
}
