using System;

namespace PeldaRia.Utils
{
    public static class StringUtils
    {
        /// <summary>
        /// The text cut to at most maxLength characters.
        /// </summary>
        public static string SubstringMax(string text, int maxLength) =>
            text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);

        /// <summary>
        /// The bytes as lower-case hexadecimal.
        /// </summary>
        public static string BytesToString(byte[] bytes) => bytes == null ? string.Empty : Convert.ToHexString(bytes).ToLowerInvariant();
    }
}
