using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sydenor.Backend.Settings
{
    /// <summary>
    /// The settings that AppConfig reads. Sections are parsed in turn, and a key parsed later
    /// replaces the earlier value. A missing or unreadable value gives the default.
    /// </summary>
    public class ConfigParser : ConfigReader
    {
        public void ParseString(string str, ConfigParserSection section) => ParseString(str, section.ToString());

        public void ParseResourceFile(string fileName, ConfigParserSection section) => ParseResourceFile(fileName, section.ToString());

        public bool GetBoolValue(string key, bool defaultValue = false) =>
            bool.TryParse(GetValue(key), out var value) ? value : defaultValue;

        public int GetIntValue(string key, int defaultValue = 0) =>
            int.TryParse(GetValue(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public double GetDoubleValue(string key, double defaultValue = 0d) =>
            double.TryParse(GetValue(key), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public DateTime? GetDateTimeValue(string key) =>
            DateTime.TryParse(GetValue(key), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var value) ? value : null;

        public T? GetEnum<T>(string key) where T : struct, Enum =>
            Enum.TryParse<T>(GetValue(key), true, out var value) ? value : null;

        /// <summary>
        /// Comma separated names; a name that is no member of T gives unknownValue.
        /// </summary>
        public SortedSet<T> GetSortedSet<T>(string key, T unknownValue) where T : struct, Enum
        {
            var result = new SortedSet<T>();
            var str = GetValue(key);
            if (string.IsNullOrWhiteSpace(str))
                return result;
            foreach (var name in str.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                result.Add(Enum.TryParse<T>(name.Trim(), true, out var value) ? value : unknownValue);
            return result;
        }
    }

    public enum ConfigParserSection
    {
        Release,
        ReleasePlatform,
        ReleaseResource,
        Debug,
        DebugPlatform,
        Tests
    }

    public static class ConfigKeys
    {
        public const string EditorPlatformType = "EditorPlatformType";
        public const string OverrideLastFtpTestDate = "OverrideLastFtpTestDate";
    }
}
