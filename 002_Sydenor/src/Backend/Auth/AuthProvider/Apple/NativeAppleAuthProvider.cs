/*
 * Runs native Sign in with Apple and turns its callbacks into an awaitable AppleAuthResult.
 * SignInWithAppleAsync checks platform support, then creates a fresh completion source and a nonce
 * pair. It passes the hashed nonce to the login call and awaits the completion source, which the
 * success or error callback fills. The raw nonce travels back in the success result so a later
 * token exchange can use it alongside the identity token.
 */
using System;
using System.Threading.Tasks;
using AppleAuth;
using AppleAuth.Enums;
using NLog;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Logging;

namespace Sydenor.Backend.Auth.AuthProvider.Apple
{
    /// <summary>
    /// A new TaskCompletionSource is created for each sign-in call, so the provider can be
    /// used again after a previous sign-in completes.
    /// </summary>
    public class NativeAppleAuthProvider : IAppleAuthProvider
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Debug messages need both the logger's debug level and the DebugUserAuth app setting.
        /// </summary>
        private static bool IsDebugLoggingEnabled => Log.IsDebugEnabled && AppConfig.DebugUserAuth;

        private readonly IAppleAuthManager appleAuthManager;
        /// <summary>
        /// Completion source for the sign-in in progress; the callbacks write into whichever
        /// instance is stored here at the moment they run.
        /// </summary>
        private TaskCompletionSource<AppleAuthResult> result;

        public NativeAppleAuthProvider()
        {
            var deserializer = new AppleAuth.Native.PayloadDeserializer();
            appleAuthManager = new AppleAuthManager(deserializer);
            result = new TaskCompletionSource<AppleAuthResult>();
        }

        public async Task<AppleAuthResult> SignInWithAppleAsync()
        {
            // Unsupported platforms return at once with the Unsupported status and leave the
            // stored completion source untouched.
            if (!AppleAuthManager.IsCurrentPlatformSupported)
            {
                Log.Warn("Sign in with Apple not supported");
                return new AppleAuthResult(SignInWithAppleStatus.Unsupported);
            }

            this.result = new TaskCompletionSource<AppleAuthResult>();
            AppleLoginSessionNonce appleSessionNonce = CreateAppleSessionNonce();
            // This local holds the value finally returned; it shadows the completion source field,
            // which is always reached through this.result.
            AppleAuthResult result;
            // The SHA-256 hashed nonce goes into the login args, while the raw nonce stays
            // captured for the success result.
            var args = new AppleAuthLoginArgs(LoginOptions.IncludeEmail | LoginOptions.IncludeFullName, appleSessionNonce.Nonce);
            if (IsDebugLoggingEnabled)
            {
                Log.Debug("Try to call native login with apple ID.");
            }

            try
            {
                appleAuthManager.LoginWithAppleId(
                    args,
                    credential =>
                    {
                        if (IsDebugLoggingEnabled)
                        {
                            Log.Debug("Calling native login with apple ID was successful");
                        }

                        // A credential of any other type counts as a failure; on success the
                        // identity token, authorization code and raw nonce are copied into the
                        // result.
                        if (credential is not AppleAuth.Interfaces.IAppleIDCredential appleAccount)
                        {
                            Log.Error($"Calling native login with apple ID problem: Credential is not instance {nameof(AppleAuth.Interfaces.IAppleIDCredential)}");
                            this.result.SetResult(new AppleAuthResult(SignInWithAppleStatus.Failed));
                        }
                        else
                        {
                            if (IsDebugLoggingEnabled)
                            {
                                Log.Debug("Try to call firebase method for apple login");
                            }

                            this.result.SetResult(new AppleAuthResult(appleAccount.IdentityToken, appleAccount.AuthorizationCode, appleSessionNonce.RawNonce));
                        }
                    },
                    error =>
                    {
                        // Error code 1001 is reported as a cancellation logged at info level, not
                        // as a failure.
                        if (error.Code == 1001)
                        {
                            Log.Info("Sign in with Apple cancelled");
                            this.result.SetResult(new AppleAuthResult(SignInWithAppleStatus.Cancelled));
                            return;
                        }

                        Log.Error("Sign in with Apple fail {Message}", error.LocalizedDescription);
                        this.result.SetResult(new AppleAuthResult(SignInWithAppleStatus.Failed));
                    });

                // Suspends until one of the two callbacks sets the result; nothing else in this
                // class completes this task.
                result = await this.result.Task;
            }
            catch (Exception e)
            {
                // Exceptions thrown by the login call or while awaiting become a Failed result
                // instead of propagating.
                Log.Error(e, "Apple auth error: {Message}", e.Message);
                result = new AppleAuthResult(SignInWithAppleStatus.Failed);
            }

            return result;
        }

        private static AppleLoginSessionNonce CreateAppleSessionNonce()
        {
            // 32 random characters form the raw nonce, and its SHA-256 form becomes Nonce.
            var rawNonce = TextUtils.GenerateRandomString(32);
            return new AppleLoginSessionNonce(SimpleHasher.GenerateSHA256NonceFromRawNonce(rawNonce), rawNonce);
        }

        /// <summary>
        /// Forwards to the manager's Update; this class never calls it itself, so its owner has to.
        /// </summary>
        public void UpdateCallbacks()
        {
            appleAuthManager.Update();
        }
    }
}
