/*
 * Turns numbers into text for one Unit. The constructor builds a custom .NET number format,
 * FormatValue applies it in the current culture, and FormatParts appends the unit symbol to the
 * formatted numbers. The static Format joins any such parts array into one string, so callers can
 * also build parts themselves.
 */
using System;
using System.Globalization;
using System.Linq;
using PeldaRia.Utils.Units;

namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Formats numbers of one unit with a fixed count of decimal places. Parts are the formatted
    /// numbers followed by the unit's symbol.
    /// </summary>
    public class UnitFormatter
    {
        private readonly Unit unit;
        private readonly string numberFormat;

        public UnitFormatter(Unit unit, int decimalPlaces, DecimalPlacesFormat decimalPlacesFormat = DecimalPlacesFormat.Fixed)
        {
            this.unit = unit;
            // Two places with Fixed gives "0.00", which always shows two digits. Any other mode
            // gives "0.##", which drops trailing zeros, and zero or fewer places gives whole
            // numbers.
            numberFormat = decimalPlaces <= 0
                ? "0"
                : "0." + new string(decimalPlacesFormat == DecimalPlacesFormat.Fixed ? '0' : '#', decimalPlaces);
        }

        public string FormatValue(double value)
        {
            // -0.004 with "0.00" formats as "-0.00", and parsing it back yields zero.
            var text = value.ToString(numberFormat, CultureInfo.CurrentCulture);
            // A value that rounds to zero is shown without a minus sign.
            return double.Parse(text, NumberStyles.Float, CultureInfo.CurrentCulture) == 0 ? 0d.ToString(numberFormat, CultureInfo.CurrentCulture) : text;
        }

        public string[] FormatParts(double value) => new[] { FormatValue(value), FormatUnit(unit) };

        /// <summary>
        /// Several numbers come before one symbol, so Format joins them with spaces: 5 and 3 in kg
        /// give "5 3 kg".
        /// </summary>
        public string[] FormatParts(params double[] values) => values.Select(FormatValue).Append(FormatUnit(unit)).ToArray();

        public string Format(double value, UnitFormat unitFormat = UnitFormat.Style1) => Format(FormatParts(value), unitFormat);

        /// <summary>
        /// Style1: value and unit apart ("120 w"), but a percent sign sticks to the value ("1.3%").
        /// Style2: value and unit together ("120w").
        /// </summary>
        public static string Format(string[] parts, UnitFormat unitFormat)
        {
            if (parts == null || parts.Length == 0) return string.Empty;
            // Every part but the last is a value; the last is the unit text.
            var value = string.Join(" ", parts.Take(parts.Length - 1));
            var unitText = parts[parts.Length - 1];
            // An empty unit, such as the one for Unit.One, gets no separator.
            if (string.IsNullOrEmpty(unitText)) return value;
            var separator = unitFormat == UnitFormat.Style1 && !unitText.StartsWith("%", StringComparison.Ordinal) ? " " : string.Empty;
            return value + separator + unitText;
        }

        /// <summary>
        /// Units without a case fall back to the enum member's name.
        /// </summary>
        public static string FormatUnit(Unit unit) => unit switch
        {
            Unit.One => string.Empty,
            Unit.Meter => "m",
            Unit.Kilometer => "km",
            Unit.Centimeter => "cm",
            Unit.Mile => "mi",
            Unit.Feet => "ft",
            Unit.Inch => "in",
            Unit.MetersPerSecond => "m/s",
            Unit.KilometersPerHour => "km/h",
            Unit.MilesPerHour => "mph",
            Unit.MinutesPerKilometer => "/ km",
            Unit.MinutesPerMile => "/ mi",
            Unit.Kilogram => "kg",
            Unit.Pound => "lb",
            Unit.Joule => "J",
            Unit.Kilojoule => "kJ",
            Unit.Calorie => "kcal",
            Unit.Byte => "B",
            Unit.Kilobyte => "KB",
            Unit.Megabyte => "MB",
            Unit.Gigabyte => "GB",
            Unit.Watt => "w",
            Unit.WattPerKg => "w/kg",
            Unit.Percent => "%",
            Unit.PercentFtp => "%",
            Unit.Tss => "TSS",
            Unit.BeatsPerMinute => "bpm",
            Unit.RevolutionsPerMinute => "rpm",
            Unit.StepsPerMinute => "spm",
            Unit.Minute => "min",
            _ => unit.ToString()
        };
    }
}
