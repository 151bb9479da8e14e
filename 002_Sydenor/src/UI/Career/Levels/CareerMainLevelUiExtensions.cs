/*
 * Converts a career level's hex color string into a Unity Color for display. If parsing throws, it
 * logs the bad value and falls back to dark gray.
 */
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Consts;
using PeldaRia.Logging;
using NLog;
using System;
using UnityEngine;

namespace Sydenor.UI.Career.Levels
{
    public static class CareerMainLevelUiExtensions
    {
        private static readonly NLog.ILogger Log = SydenorLogger.GetLogger();

        public static Color GetColor(this CareerMainLevelData thiz)
        {
            try
            {
                return ColorUtils.FromHex(thiz.Color);
            }
            catch (Exception e)
            {
                // Any exception from the parse is caught, so a malformed or missing value never
                // reaches the caller.
                Log.Error(e, "Unable to parse {Color}: {ColorValue}", nameof(thiz.Color), thiz.Color);
                return Colors.DarkGray;
            }
        }
    }
}
