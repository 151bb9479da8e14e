/*
 * Analytics version strings, each three numbers joined by hyphens; the default event version is
 * "1-0-0".
 */
namespace PeldaRia.Analytics
{
    public static class AnalyticsVersions
    {
        public const string DefaultEventVersion = "1-0-0";
        public const string EventVersion101 = "1-0-1";
        public const string EventVersion111 = "1-1-1";
        public const string Version200 = "2-0-0";
        public const string Version303 = "3-0-3";
    }
}
