namespace Sydenor.UI.Analytics
{
    /// <summary>
    /// Text helpers for building analytics ids.
    /// </summary>
    public static class TextUtils
    {
        /// <summary>
        /// "hair" gives "Hair"; null and empty stay as they are.
        /// </summary>
        public static string FirstCharToUpper(string text) =>
            string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
    }
}
