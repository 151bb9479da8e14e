using System.Globalization;

namespace PeldaRia.Backend.Utils
{
    /// <summary>
    /// Numbers from text written with a point for decimals, whatever the device's culture.
    /// </summary>
    public static class ParserUtils
    {
        public static bool TryParseDouble(string text, out double value) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        public static double ParseDouble(string text) => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
