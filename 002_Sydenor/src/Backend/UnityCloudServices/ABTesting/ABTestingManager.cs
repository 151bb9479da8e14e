/*
 * Reads remote config values as typed A/B settings and signs the user in to Unity services. Store
 * wraps the RemoteConfigService app config object, taken when the manager is built. Every typed
 * getter reads the raw string and parses it, so a missing key and a value of the wrong form both
 * return the caller's default. DataInit only tries to sign in, and a failed sign-in is logged, not
 * thrown.
 */
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Sydenor.Backend.UnityCloudServices.ABTesting.RemoteConfig;
using Unity.Services.RemoteConfig;

namespace Sydenor.Backend.UnityCloudServices.ABTesting
{
    /// <summary>
    /// Gives the A/B test values of the signed-in user from the remote config; a key that is
    /// missing or does not parse gives the caller's default.
    /// </summary>
    public class ABTestingManager : IRuntimeConfigStoreProvider, IUserDataLoader
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly string firebaseUid;
        private readonly IUnityServicesAuthenticationProvider authenticationProvider;

        public ABTestingManager(string firebaseUid, IUnityServicesAuthenticationProvider authenticationProvider)
        {
            this.firebaseUid = firebaseUid;
            this.authenticationProvider = authenticationProvider;
        }

        public IRuntimeConfig Store { get; } = new RemoteRuntimeConfig(RemoteConfigService.Instance.appConfig);

        public bool WaitForDataInit => false;

        public async Task DataInit(CancellationToken ct)
        {
            // InitAsync runs only when the user is not already signed in. If it returns false, the
            // failure is logged and loading goes on, so values come from defaults.
            if (!authenticationProvider.IsSignedIn && !await authenticationProvider.InitAsync())
                Log.Warn("Unity services sign-in failed for {User}; A/B values fall back to defaults", firebaseUid);
        }

        private class RemoteRuntimeConfig : IRuntimeConfig
        {
            private readonly RuntimeConfig config;

            public RemoteRuntimeConfig(RuntimeConfig config) => this.config = config;

            /// <summary>
            /// bool.TryParse accepts only true or false, in any letter case. A value such as 1, or
            /// a null for a missing key, gives defaultValue.
            /// </summary>
            public bool GetBool(string key, bool defaultValue = false) =>
                bool.TryParse(config.GetString(key, null), out var v) ? v : defaultValue;

            public int GetInt(string key, int defaultValue = default) =>
                int.TryParse(config.GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;

            /// <summary>
            /// The invariant culture makes 1.5 parse the same way on every device. The text 1,5
            /// fails NumberStyles.Float and gives defaultValue.
            /// </summary>
            public float GetFloat(string key, float defaultValue = default) =>
                float.TryParse(config.GetString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;

            public string GetString(string key, string defaultValue = "") => config.GetString(key, defaultValue);
        }
    }
}
