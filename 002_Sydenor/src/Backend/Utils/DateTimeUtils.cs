using System;
using System.Globalization;

namespace Sydenor.Backend.Utils
{
    public static class DateTimeUtils
    {
        /// <summary>Current time in UTC, the time base of server dates.</summary>
        public static DateTime Now => DateTime.UtcNow;

        public static DateTime ParseDateTimeUtc(object value)
        {
            return value is DateTime dateTime
                ? dateTime.ToUniversalTime()
                : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        public static DateTime ParseDate(object value)
        {
            return value is DateTime dateTime
                ? dateTime.Date
                : DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal).Date;
        }

        /// <summary>
        /// A JSON date is either an ISO 8601 string or a number of milliseconds since the Unix epoch.
        /// </summary>
        public static DateTime ParseJsonUtcDateTime(object value)
        {
            return value is long or int or double
                ? DateTime.UnixEpoch.AddMilliseconds(Convert.ToDouble(value, CultureInfo.InvariantCulture))
                : ParseDateTimeUtc(value);
        }

        /// <summary>Date and time shown to the rider, in local time.</summary>
        public static string ToSydenorFormattedDatetime(this DateTime dateTime)
        {
            return dateTime.ToLocalTime().ToString("d MMM yyyy, HH:mm", CultureInfo.CurrentCulture);
        }
    }
}
