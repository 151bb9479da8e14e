using System;
using System.Collections.Generic;
using System.Globalization;
using Sydenor.Backend.Settings;

namespace PeldaRia.Configurations
{
    /// <summary>
    /// ConfigReader with typed values. A missing or unreadable value gives the default.
    /// </summary>
    public class ConfigParser : ConfigReader
    {
        /// <summary>
        /// The packed resource is encoded, so it goes through the decoder.
        /// </summary>
        public void ParseResourceFile(string resourceName, string section) => ParseResourceFile(resourceName, section, true);

        public bool GetBoolValue(string key, bool defaultValue = false)
        {
            var value = GetValue(key);
            if (bool.TryParse(value, out var result)) return result;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)) return number != 0;
            return defaultValue;
        }

        public int GetIntValue(string key, int defaultValue = 0) =>
            int.TryParse(GetValue(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;

        public double GetDoubleValue(string key, double defaultValue = 0) =>
            double.TryParse(GetValue(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;

        public DateTime? GetDateTimeValue(string key) =>
            DateTime.TryParse(GetValue(key), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var result)
                ? result
                : null;

        public T? GetEnum<T>(string key) where T : struct, Enum =>
            Enum.TryParse<T>(GetValue(key), true, out var result) ? result : null;

        /// <summary>
        /// A comma separated list; an entry that names no value of T stands as unknownValue.
        /// </summary>
        public SortedSet<T> GetSortedSet<T>(string key, T unknownValue) where T : struct, Enum
        {
            var set = new SortedSet<T>();
            var value = GetValue(key);
            if (string.IsNullOrWhiteSpace(value)) return set;
            foreach (var item in value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                set.Add(Enum.TryParse<T>(item.Trim(), true, out var result) ? result : unknownValue);
            }
            return set;
        }
    }
}
