/*
 * Converts a value by scaling it to a base unit and back. Each Convert method multiplies by the
 * from-unit's factor and divides by the to-unit's, taking the factor from a private switch per
 * quantity. Each switch's default case throws an ArgumentException for any unit outside that
 * quantity, such as One or Percent.
 */
using System;

namespace PeldaRia.Utils.Units
{
    /// <summary>
    /// Converts a value between two units of one quantity; a unit of another quantity throws.
    /// </summary>
    public static class UnitConverter
    {
        /// <summary>
        /// These are the exact international definitions of the mile, foot and pound.
        /// </summary>
        public const double MetersPerMile = 1609.344;
        public const double MetersPerFoot = 0.3048;
        public const double KilogramsPerPound = 0.45359237;
        public const double JoulesPerCalorie = 4186.8;

        /// <summary>
        /// 5 km to miles is 5 × 1000 / 1609.344 ≈ 3.107. Equal units cancel, so the value comes
        /// back up to rounding.
        /// </summary>
        public static double ConvertLength(this double value, Unit from, Unit to) => value * Meters(from) / Meters(to);

        public static double ConvertSpeed(this double value, Unit from, Unit to) => value * MetersPerSecond(from) / MetersPerSecond(to);

        public static double ConvertMass(this double value, Unit from, Unit to) => value * Kilograms(from) / Kilograms(to);

        public static double ConvertEnergy(this double value, Unit from, Unit to) => value * Joules(from) / Joules(to);

        public static double ConvertInformation(this double value, Unit from, Unit to) => value * Bytes(from) / Bytes(to);

        /// <summary>
        /// Pace is time per distance: minutes per kilometre to minutes per mile grows by the mile's length.
        /// </summary>
        public static double ConvertPace(this double value, Unit from, Unit to) => value / KilometersOfPace(from) * KilometersOfPace(to);

        /// <summary>
        /// Unit.Foot needs no arm of its own because it shares the value of Feet. An inch is a
        /// twelfth of a foot, 0.0254 m.
        /// </summary>
        private static double Meters(Unit unit) => unit switch
        {
            Unit.Meter => 1,
            Unit.Kilometer => 1000,
            Unit.Centimeter => 0.01,
            Unit.Mile => MetersPerMile,
            Unit.Feet => MetersPerFoot,
            Unit.Inch => MetersPerFoot / 12,
            _ => throw NotOf(unit, "length")
        };

        /// <summary>
        /// The d suffix makes 1000 / 3600 a double division, about 0.2778; with two int operands
        /// the result would be 0.
        /// </summary>
        private static double MetersPerSecond(Unit unit) => unit switch
        {
            Unit.MetersPerSecond => 1,
            Unit.KilometersPerHour => 1000 / 3600d,
            Unit.MilesPerHour => MetersPerMile / 3600,
            _ => throw NotOf(unit, "speed")
        };

        private static double Kilograms(Unit unit) => unit switch
        {
            Unit.Kilogram => 1,
            Unit.Pound => KilogramsPerPound,
            _ => throw NotOf(unit, "mass")
        };

        private static double Joules(Unit unit) => unit switch
        {
            Unit.Joule => 1,
            Unit.Kilojoule => 1000,
            Unit.Calorie => JoulesPerCalorie,
            _ => throw NotOf(unit, "energy")
        };

        /// <summary>
        /// These are decimal multiples: a kilobyte here is 1000 bytes, not 1024.
        /// </summary>
        private static double Bytes(Unit unit) => unit switch
        {
            Unit.Byte => 1,
            Unit.Kilobyte => 1e3,
            Unit.Megabyte => 1e6,
            Unit.Gigabyte => 1e9,
            _ => throw NotOf(unit, "information")
        };

        /// <summary>
        /// Pace divides by the from-unit's kilometres and multiplies by the to-unit's, the inverse
        /// of the other conversions. For example, 8 min/mile becomes 8 / 1.609344 ≈ 4.97 min/km.
        /// </summary>
        private static double KilometersOfPace(Unit unit) => unit switch
        {
            Unit.MinutesPerKilometer => 1,
            Unit.MinutesPerMile => MetersPerMile / 1000,
            _ => throw NotOf(unit, "pace")
        };

        /// <summary>
        /// The reported parameter name is always "unit", whether the bad value came in as from or
        /// as to.
        /// </summary>
        private static ArgumentException NotOf(Unit unit, string quantity) =>
            new ArgumentException($"{unit} is not a unit of {quantity}", nameof(unit));
    }
}
