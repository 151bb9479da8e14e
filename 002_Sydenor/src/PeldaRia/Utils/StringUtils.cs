using System;

namespace PeldaRia.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// The text cut to at most maxLength characters (1000 when not given, as for log lines).
        /// </summary>
        public static string SubstringMax(string text, int maxLength = 1000) =>
            text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);

        /// <summary>
        /// The bytes as lower-case hexadecimal.
        /// </summary>
        public static string BytesToString(byte[] bytes) => bytes == null ? string.Empty : Convert.ToHexString(bytes).ToLowerInvariant();
    }
}
