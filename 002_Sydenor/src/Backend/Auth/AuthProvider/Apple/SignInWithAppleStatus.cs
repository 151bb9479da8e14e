/*
 * Apple sign-in outcomes; Unknown is zero, so it is the default value.
 */
namespace Sydenor.Backend.Auth.AuthProvider.Apple
{
    public enum SignInWithAppleStatus
    {
        Unknown = 0,
        Unsupported = 1,
        Success = 2,
        Cancelled = 3,
        Failed = 4,
    }
}
