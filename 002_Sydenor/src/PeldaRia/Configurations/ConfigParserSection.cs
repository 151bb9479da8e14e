namespace PeldaRia.Configurations
{
    /// <summary>
    /// Names of the layers a ConfigParser reads, in the order they are read; a later layer wins.
    /// </summary>
    public static class ConfigParserSection
    {
        public const string Release = "Release";
        public const string ReleasePlatform = "ReleasePlatform";
        public const string ReleaseResource = "ReleaseResource";
        public const string Debug = "Debug";
        public const string DebugPlatform = "DebugPlatform";
        public const string Tests = "Tests";
    }

    public static class ConfigKeys
    {
        public const string EditorPlatformType = "EditorPlatformType";
        public const string OverrideLastFtpTestDate = "OverrideLastFtpTestDate";
    }
}
