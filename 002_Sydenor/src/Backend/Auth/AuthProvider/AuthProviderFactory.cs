/*
 * Chooses the platform-specific sign-in providers and reports which sign-in methods the current
 * platform supports. Apple sign-in is offered only on iOS through NativeAppleAuthProvider, and
 * Facebook support follows the mobile check.
 */
using System;
using Sydenor.Backend.Auth.AuthProvider.Apple;
using Sydenor.Backend.Auth.AuthProvider.Facebook;
using SydenorUtils = PeldaRia.UI.Util.Platform;

namespace Sydenor.Backend.Auth.AuthProvider
{
    public static class AuthProviderFactory
    {
        public static IFacebookAuthProvider GetFacebookAuthProvider()
        {
            // Throws on every call, whatever the support flags report.
            throw new Exception("Facebook auth. is not supported for current platform");
        }

        public static bool IsNativeFacebookAuthSupported => SydenorUtils.IsMobile;

        public static bool IsFacebookAuthSupported => IsNativeFacebookAuthSupported;

        public static bool IsAppleLoginSupported => SydenorUtils.IsIos;

        public static IAppleAuthProvider GetAppleAuthProvider()
        {
            if (IsAppleLoginSupported)
            {
                return new NativeAppleAuthProvider();
            }

            throw new Exception("Apple auth. is not supported for current platform");
        }
    }
}
