namespace Sydenor.Backend.FeatureFlags.Model
{
    /// <summary>
    /// Constants for FeatureFlags context keys.
    /// </summary>
    public static class ContextConstants
    {
        /// <summary>
        /// Device Context keys - prefixes with device - set static in ctor
        /// For some values we can add condition with ToLower e.g. platform operator 'none of'
        /// </summary>
        public static class Device
        {
            public const string Platform = "platform";
            public const string GpuVendor = "gpuVendor";
            public const string Gpu = "gpu";
            public const string Os = "os";
            public const string Cpu = "cpu";

            /// <summary>
            /// For platform - Device.Platform (Use Lower Case)
            /// </summary>
            public static class Platforms
            { 
                internal const string OsX = "osx";
                internal const string Win = "win";
                internal const string AppleIOs = "ios";
                internal const string AppleTvOs = "tvos";
                internal const string Android = "android";
                internal const string Unknown = "unknown";
            }
        }

        /// <summary>
        /// Environment context keys - prefixes with environment - need to set manual as property in FeatureFlagManager - because value can be changed
        /// </summary>
        public static class Environment
        {
            public const string Version = "version";
            public const string Dev = "dev";
            public const string Prod = "prod";
        }

        /// <summary>
        /// User context keys - prefixes with user - need to set manual as property in FeatureFlagManager - because value can be changed
        /// </summary>
        public static class User
        {
            /// <summary>
            /// This key carries personal data into the flag context.
            /// </summary>
            public const string Email = "email";
            public const string Username = "username";
            public const string CountryCode = "countryCode";
            public const string LanguageCode = "languageCode";
            public const string Gender = "gender";
            public const string UnitSystem = "unitSystem";
            public const string Weight = "weight";
            public const string Height = "height";
            public const string Ftp = "ftp";
            public const string MaxHeartRate = "maxHeartRate";
            public const string Age = "age";
        }
    }
}
