using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Enum conversions that never throw: a name that fits no value gives false or the default.
    /// </summary>
    public static class EnumUtils<T> where T : struct, Enum
    {
        public static T[] GetValues() => (T[])Enum.GetValues(typeof(T));

        public static bool IsDefined(T value) => Enum.IsDefined(typeof(T), value);

        public static bool TryConvert(string text, out T value, bool ignoreCase = false, bool trim = false)
        {
            value = default;
            if (text == null)
            {
                return false;
            }
            if (trim)
            {
                text = text.Trim();
            }
            // Numbers are not names: "3" converts only through a defined value.
            return Enum.TryParse(text, ignoreCase, out value) && (!int.TryParse(text, out _) || Enum.IsDefined(typeof(T), value));
        }

        public static T Convert(string text, T defaultValue, bool ignoreCase = false, bool trim = false) =>
            TryConvert(text, out var value, ignoreCase, trim) ? value : defaultValue;

        /// <summary>
        /// The value's [Description], or its name without one.
        /// </summary>
        public static string GetDescriptionFromEnumValue(T value) =>
            typeof(T).GetField(value.ToString())?.GetCustomAttributes<DescriptionAttribute>().FirstOrDefault()?.Description ?? value.ToString();
    }
}
