// Stand-in for the Sign in with Apple Unity plugin (AppleAuth): a sign-in service that is not rebuilt; no native sign-in exists here.
using System;
using AppleAuth.Enums;
using AppleAuth.Interfaces;

namespace AppleAuth.Enums
{
    [Flags]
    public enum LoginOptions
    {
        None = 0,
        IncludeFullName = 1 << 0,
        IncludeEmail = 1 << 1
    }
}

namespace AppleAuth.Interfaces
{
    public interface ICredential
    {
        string User { get; }
    }

    public interface IAppleIDCredential : ICredential
    {
        byte[] IdentityToken { get; }
        byte[] AuthorizationCode { get; }
    }

    public interface IAppleError
    {
        int Code { get; }
        string LocalizedDescription { get; }
    }

    public interface IPayloadDeserializer
    {
    }
}

namespace AppleAuth.Native
{
    public class PayloadDeserializer : IPayloadDeserializer
    {
    }
}

namespace AppleAuth
{
    public struct AppleAuthLoginArgs
    {
        public AppleAuthLoginArgs(LoginOptions options, string nonce = null)
        {
            Options = options;
            Nonce = nonce;
        }

        public LoginOptions Options { get; }
        public string Nonce { get; }
    }

    public interface IAppleAuthManager
    {
        void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback);
        void Update();
    }

    public class AppleAuthManager : IAppleAuthManager
    {
        private class Error : IAppleError
        {
            public int Code { get; set; }
            public string LocalizedDescription { get; set; }
        }

        private Action pending;

        public AppleAuthManager(IPayloadDeserializer payloadDeserializer)
        {
        }

        // No platform here offers native Sign in with Apple.
        public static bool IsCurrentPlatformSupported => false;

        // Answers with an error on the next Update, as the native side would report an unsupported request.
        public void LoginWithAppleId(AppleAuthLoginArgs loginArgs, Action<ICredential> successCallback, Action<IAppleError> errorCallback) =>
            pending = () => errorCallback?.Invoke(new Error { Code = 1000, LocalizedDescription = "Sign in with Apple is not available on this platform." });

        public void Update()
        {
            var callback = pending;
            pending = null;
            callback?.Invoke();
        }
    }
}
