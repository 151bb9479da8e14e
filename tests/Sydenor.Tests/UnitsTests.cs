/*
 * Pins the exact text produced by the unit and time formatters, with the invariant culture set so
 * that results do not depend on the machine.
 */
using System.Globalization;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using Sydenor.Backend.Utils;
using Xunit;

namespace Sydenor.Tests
{
    public class UnitsTests
    {
        public UnitsTests()
        {
            // xUnit builds a new instance for each test, so every test formats with a dot as the
            // decimal separator.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Distances below 1000 m show as whole metres, 1240 m is 1.24 km, and large distances drop
        /// their decimals. 300 m is 984.25 ft, shown as 984, and 19312.128 m is exactly 12 miles.
        /// </summary>
        [Theory]
        [InlineData(210, UnitSystem.Metric, "210 m")]
        [InlineData(1240, UnitSystem.Metric, "1.24 km")]
        [InlineData(1500000, UnitSystem.Metric, "1500 km")]
        [InlineData(300, UnitSystem.English, "984 ft")]
        [InlineData(19312.128, UnitSystem.English, "12.00 mi")]
        public void Distance_switches_unit_at_the_bounds(double meters, UnitSystem system, string expected)
        {
            Assert.Equal(expected, Units.FormatDistance(meters, system));
        }

        [Fact]
        public void Values_formatted_together_share_the_unit_of_the_largest()
        {
            // 2010 m picks km for both values, so 999 m shows as 1.00 after rounding 0.999, and
            // the unit comes last.
            Assert.Equal(new[] { "1.00", "2.01", "km" }, Units.FormatDistanceParts(UnitSystem.Metric, 999, 2010));
        }

        [Fact]
        public void Speed_weight_and_pace_convert_to_english_units()
        {
            Assert.Equal("35.0 km/h", Units.FormatSpeed(35 / 3.6, UnitSystem.Metric));
            Assert.Equal("22.0 mph", Units.FormatSpeed(22 * UnitConverter.MetersPerMile / 3600, UnitSystem.English));
            // 81 kg times about 2.2046 is 178.57 lb.
            Assert.Equal("178.6 lb", Units.FormatWeight(81, UnitSystem.English));
            Assert.Equal("81 kg", Units.FormatWeight(81, UnitSystem.Metric));
            // Pace is taken in minutes per kilometre: 5.65 is 5 min 39 s. 5 min/km times 1.609344
            // is 8.05 min, shown as 8:03 per mile.
            Assert.Equal("5:39 / km", Units.FormatPace(5.65, UnitSystem.Metric));
            Assert.Equal("8:03 / mi", Units.FormatPace(5, UnitSystem.English));
        }

        [Fact]
        public void Percent_sticks_to_the_value_and_ranges_write_the_unit_once()
        {
            Assert.Equal("1.3%", Units.FormatSlope(1.3));
            Assert.Equal("109-123 w", Units.FormatPowerRange(109, 123));
            Assert.Equal("120w", Units.FormatPower(120, UnitFormat.Style2));
        }

        /// <summary>
        /// Memory steps by 1000: 123,000 bytes is 123 KB and 1,120,000,000 bytes is 1.12 GB.
        /// </summary>
        [Theory]
        [InlineData(10, "10 B")]
        [InlineData(123000, "123 KB")]
        [InlineData(1100000, "1.1 MB")]
        [InlineData(1120000000, "1.12 GB")]
        public void Memory_uses_decimal_units(double bytes, string expected)
        {
            Assert.Equal(expected, Units.FormatMemory(bytes));
        }

        [Fact]
        public void Time_styles()
        {
            // 3909 s is 1 h 5 min 9 s.
            Assert.Equal("1:05:09", TimeFormatter.Format(3909, TimeFormat.Style1));
            Assert.Equal("5:39", TimeFormatter.Format(339, TimeFormat.Style3));
            Assert.Equal("-0:12", TimeFormatter.Format(-12, TimeFormat.Style12));
            Assert.Equal("12.3", TimeFormatter.Format(12.34, TimeFormat.Style13));
        }
    }
}
