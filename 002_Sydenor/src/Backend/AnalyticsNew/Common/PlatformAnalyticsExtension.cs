using UnityEngine;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    public static class PlatformAnalyticsExtension
    {
        /// <summary>
        /// The analytics app name: the base name with the platform family, e.g. "SYDENOR-AR-WINDOWS";
        /// editors count as their desktop platform and other platforms keep the base name.
        /// </summary>
        public static string ToAppAnalyticValue(this RuntimePlatform platform, string appName)
        {
            return platform switch
            {
                RuntimePlatform.WindowsPlayer or RuntimePlatform.WindowsEditor => appName + "-WINDOWS",
                RuntimePlatform.OSXPlayer or RuntimePlatform.OSXEditor => appName + "-MACOS",
                RuntimePlatform.IPhonePlayer => appName + "-IOS",
                RuntimePlatform.tvOS => appName + "-TVOS",
                RuntimePlatform.Android => appName + "-ANDROID",
                _ => appName,
            };
        }
    }
}
