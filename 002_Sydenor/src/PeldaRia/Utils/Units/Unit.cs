/*
 * Lists the units the app converts and labels, grouped by quantity. Members take implicit values
 * counting up from 0 at One, so inserting a member renumbers every member after it.
 */
namespace PeldaRia.Utils.Units
{
    public enum Unit
    {
        One,
        // length
        Meter,
        Kilometer,
        Centimeter,
        Mile,
        Feet,
        /// <summary>
        /// An alias: Foot has the same value as Feet, so the two compare equal.
        /// </summary>
        Foot = Feet,
        Inch,
        // speed
        MetersPerSecond,
        KilometersPerHour,
        MilesPerHour,
        // pace
        MinutesPerKilometer,
        MinutesPerMile,
        // mass
        Kilogram,
        Pound,
        // energy
        Joule,
        Kilojoule,
        Calorie,
        // information
        Byte,
        Kilobyte,
        Megabyte,
        Gigabyte,
        // power and training
        Watt,
        WattPerKg,
        Percent,
        PercentFtp,
        Tss,
        BeatsPerMinute,
        RevolutionsPerMinute,
        StepsPerMinute,
        // time
        Minute
    }
}
