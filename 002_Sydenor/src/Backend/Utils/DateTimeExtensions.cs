using System;

namespace Sydenor.Backend.Utils
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Subtracts without going below DateTime.MinValue (where plain subtraction throws).
        /// </summary>
        public static DateTime SafeSubtract(this DateTime value, TimeSpan span) =>
            value - DateTime.MinValue < span ? DateTime.MinValue : value - span;

        /// <summary>
        /// Seconds since the Unix epoch, with the fraction; a local or unspecified time counts as local.
        /// </summary>
        public static double ToUnixTimestamp(this DateTime value) =>
            (value.ToUniversalTime() - DateTime.UnixEpoch).TotalSeconds;
    }
}
