using System;
using System.Globalization;

namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Formats a duration given in seconds. A negative duration gets a leading minus sign.
    /// </summary>
    public static class TimeFormatter
    {
        public static string Format(this TimeSpan time, TimeFormat format = TimeFormat.Style1) => Format(time.TotalSeconds, format);

        public static string Format(this double seconds, TimeFormat format = TimeFormat.Style1)
        {
            if (double.IsNaN(seconds) || double.IsInfinity(seconds)) return "--:--";
            var sign = seconds < 0 ? "-" : string.Empty;
            var abs = Math.Abs(seconds);
            var whole = (long)Math.Floor(abs);
            long h = whole / 3600, m = whole / 60 % 60, s = whole % 60;
            var tenths = (int)Math.Floor((abs - whole) * 10);
            switch (format)
            {
                // 1:05:09, 0:00:42: a clock of the ride
                case TimeFormat.Style1:
                    return sign + $"{h}:{m:00}:{s:00}";
                // 1h 05m, 12m: an estimated duration
                case TimeFormat.Style2:
                    return sign + (h > 0 ? $"{h}h {m:00}m" : $"{m}m");
                // 5:39, 1:05:09: a pace or a split
                case TimeFormat.Style3:
                    return sign + (h > 0 ? $"{h}:{m:00}:{s:00}" : $"{m}:{s:00}");
                // 42: whole seconds
                case TimeFormat.Style4:
                    return sign + whole.ToString(CultureInfo.InvariantCulture);
                // 5:39.4, 1:05:09.4: a result or a gap to tenths
                case TimeFormat.Style5:
                    return sign + (h > 0 ? $"{h}:{m:00}:{s:00}.{tenths}" : $"{m}:{s:00}.{tenths}");
                // 12h 30m: a total of moving time
                case TimeFormat.Style10:
                    return sign + $"{h}h {m:00}m";
                // +0:12, -1:05: a signed gap
                case TimeFormat.Style12:
                    return (seconds < 0 ? "-" : "+") + (h > 0 ? $"{h}:{m:00}:{s:00}" : $"{m}:{s:00}");
                // 12.3: seconds to tenths
                case TimeFormat.Style13:
                    return sign + abs.ToString("0.0", CultureInfo.InvariantCulture);
                // 1m 05s, 45s: a short gap
                case TimeFormat.Style15:
                    return sign + (h > 0 ? $"{h}h {m:00}m {s:00}s" : m > 0 ? $"{m}m {s:00}s" : $"{s}s");
                // 05:39.40: a lap or segment time to hundredths
                case TimeFormat.Style16:
                    var hundredths = (int)Math.Floor((abs - whole) * 100);
                    return sign + (h > 0 ? $"{h}:{m:00}:{s:00}.{hundredths:00}" : $"{m:00}:{s:00}.{hundredths:00}");
                default:
                    return sign + $"{h}:{m:00}:{s:00}";
            }
        }
    }
}
