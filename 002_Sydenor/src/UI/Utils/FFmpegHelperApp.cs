/*
 * Reports FFmpeg as supported on every platform, and can read the macOS major version from
 * SystemInfo.operatingSystem.
 */
using System;
using NLog;
using PeldaRia.Logging;
using UnityEngine;

namespace Sydenor.UI.Utils
{
    public static class FFmpegHelperApp
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        public static bool IsFFmpegSupported => true;

        private static int ReadOSXSystemVersion()
        {
            var majorVersion = 0;

            try
            {
                // Extracts e.g. "12" if SystemInfo.operatingSystem is "MacOS 12.2"
                var osParts = SystemInfo.operatingSystem.Split(' ');
                // Takes the last space-separated word and its part before the first dot; any parse
                // failure is logged and 0 is returned.
                majorVersion = int.Parse(osParts[^1].Split(".")[0]);
            }
            catch (Exception e)
            {
                Log.Warn($"OSX version not recognized: {e.Message}");
            }

            return majorVersion;
        }
    }
}
