/*
 * Converts filter values between stored data, which is whole meters for distance and ascent, and
 * what the user sees: kilometers or miles and meters or feet, chosen by UnitSystem. It also maps
 * slider positions in 0..1 to and from values. Every unit conversion rounds half away from zero to
 * an int. The step-array slider mapping gives each pair of neighbouring steps an equal share of
 * the slider and interpolates linearly inside it. The tuple overloads convert each end separately
 * and keep a null end null.
 */
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Common.Search.FilterPanel {
    public static class FilterDataConvertor {
        public static string GetDistanceUnit(UnitSystem unitSystem) {
            return UnitFormatter.FormatUnit(unitSystem == UnitSystem.English ? Unit.Mile : Unit.Kilometer);
        }

        public static (int? start, int? end) ConvertDurationToData((float? min, float? max) values) {
            // Half values round away from zero, so 2.5 becomes 3 and -2.5 becomes -3. A null end
            // stays null.
            var min = values.min == null ? (int?)null : (int)System.Math.Round(values.min.Value, System.MidpointRounding.AwayFromZero);
            var max = values.max == null ? (int?)null : (int)System.Math.Round(values.max.Value, System.MidpointRounding.AwayFromZero);
            return (min, max);
        }

        public static string GetAscendedUnit(UnitSystem unitSystem) {
            return UnitFormatter.FormatUnit(unitSystem == UnitSystem.English ? Unit.Foot : Unit.Meter);
        }

        public static int ConvertDistanceToUser(double meters, UnitSystem unitSystem) {
            // The result is whole kilometers or miles. If the converter yields 1.5 km for 1500 m,
            // the user sees 2.
            return (int)System.Math.Round(UnitConverter.ConvertLength(meters, Unit.Meter, unitSystem == UnitSystem.English ? Unit.Mile : Unit.Kilometer), System.MidpointRounding.AwayFromZero);
        }

        public static int ConvertDistanceToData(double distance, UnitSystem unitSystem) {
            // The reverse of ConvertDistanceToUser. Because the user value is whole units, a round
            // trip loses the fraction: 1500 m shows as 2 km and is stored back as 2000 m.
            return (int)System.Math.Round(UnitConverter.ConvertLength(distance, unitSystem == UnitSystem.English ? Unit.Mile : Unit.Kilometer, Unit.Meter), System.MidpointRounding.AwayFromZero);
        }

        public static int ConvertAscendedToUser(double meters, UnitSystem unitSystem) {
            return (int)System.Math.Round(UnitConverter.ConvertLength(meters, Unit.Meter, unitSystem == UnitSystem.English ? Unit.Foot : Unit.Meter), System.MidpointRounding.AwayFromZero);
        }

        public static int ConvertAscendedToData(double meters, UnitSystem unitSystem) {
            // In the metric system the source and target are both meters, so this only rounds.
            return (int)System.Math.Round(UnitConverter.ConvertLength(meters, unitSystem == UnitSystem.English ? Unit.Foot : Unit.Meter, Unit.Meter), System.MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The step values must be ascending and hold at least one element. For steps {0, 10, 50,
        /// 100} and value 30, r is 2, the in-segment fraction is 0.5 between 10 and 50, and the
        /// segment spans 1/3 to 2/3, so the result is 0.5. Values outside the step range clamp to 0
        /// or 1.
        /// </summary>
        public static float ConvertToRelative(int[] stepValues, int value) {
            if (value <= stepValues[0]) {
                return 0f;
            }

            if (value >= stepValues[stepValues.Length - 1]) {
                return 1f;
            }

            for (var r = 1; r < stepValues.Length; r++) {
                if (value <= stepValues[r]) {
                    var fromSegment = Mathf.InverseLerp(stepValues[r - 1], stepValues[r], value);
                    var fromRelative = (float)(r - 1) / (stepValues.Length - 1);
                    var toRelative = (float)r / (stepValues.Length - 1);
                    return Mathf.Lerp(fromRelative, toRelative, fromSegment);
                }
            }

            return 1;
        }

        /// <summary>
        /// The inverse of the step-array ConvertToRelative. With steps {0, 10, 50, 100} and 0.5,
        /// the segment width is 1/3, so r is 2 and the fraction inside it is 0.5, which gives 30.
        /// Mathf.RoundToInt sends .5 to the even integer, unlike the away-from-zero rounding used
        /// above.
        /// </summary>
        public static int ConvertFromRelative(int[] stepValues, float relativeValue) {
            // Clamping first means any position below 0 returns the first step and any position
            // above 1 returns the last.
            relativeValue = Mathf.Clamp01(relativeValue);

            if (relativeValue <= 0) {
                return stepValues[0];
            }

            if (relativeValue >= 1) {
                return stepValues[stepValues.Length - 1];
            }

            var tileValue = 1f / (stepValues.Length - 1);
            for (var r = 1; r < stepValues.Length; r++) {
                var fromRelative = (r - 1) * tileValue;
                var toRelative = r * tileValue;
                if (relativeValue <= toRelative) {
                    var fromSegment = Mathf.InverseLerp(fromRelative, toRelative, relativeValue);
                    return Mathf.RoundToInt(Mathf.Lerp(stepValues[r - 1], stepValues[r], fromSegment));
                }
            }

            return stepValues[stepValues.Length - 1];
        }
        
        public static float ConvertToRelative(float min, float max, float value) {
            // Mathf.InverseLerp clamps the result to 0..1 and returns 0 when min equals max.
            return Mathf.InverseLerp(min, max, value);
        }

        public static float ConvertFromRelative(float min, float max, float relativeValue) {
            // Mathf.Lerp clamps relativeValue to 0..1, so the result never leaves the range from
            // min to max.
            return Mathf.Lerp(min, max, relativeValue);
        }

        // The same conversions for a slider's range, its step values and its (possibly open) bounds.
        public static (float, float) ConvertDistanceToUser((int, int) range, UnitSystem unitSystem) =>
            (ConvertDistanceToUser(range.Item1, unitSystem), ConvertDistanceToUser(range.Item2, unitSystem));

        /// <summary>
        /// Each value is rounded to whole feet or meters and then widened back to float.
        /// </summary>
        public static float[] ConvertAscendedToUser(float[] values, UnitSystem unitSystem) =>
            System.Array.ConvertAll(values, v => (float)ConvertAscendedToUser(v, unitSystem));

        /// <summary>
        /// A null From or To stands for an open bound and passes through as null, while each set
        /// end is rounded to whole user units.
        /// </summary>
        public static (float? min, float? max) ConvertDistanceToUser((int? From, int? To) values, UnitSystem unitSystem) =>
            (values.From is { } from ? ConvertDistanceToUser(from, unitSystem) : null, values.To is { } to ? ConvertDistanceToUser(to, unitSystem) : null);

        public static (float? min, float? max) ConvertAscendedToUser((int? From, int? To) values, UnitSystem unitSystem) =>
            (values.From is { } from ? ConvertAscendedToUser(from, unitSystem) : null, values.To is { } to ? ConvertAscendedToUser(to, unitSystem) : null);

        public static (int? From, int? To) ConvertDistanceToData((float? min, float? max) values, UnitSystem unitSystem) =>
            (values.min is { } min ? ConvertDistanceToData(min, unitSystem) : null, values.max is { } max ? ConvertDistanceToData(max, unitSystem) : null);

        public static (int? From, int? To) ConvertAscendedToData((float? min, float? max) values, UnitSystem unitSystem) =>
            (values.min is { } min ? ConvertAscendedToData(min, unitSystem) : null, values.max is { } max ? ConvertAscendedToData(max, unitSystem) : null);
    }
}
