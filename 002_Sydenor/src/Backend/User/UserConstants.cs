/*
 * Keeps fixed allowed ranges for FTP and body weight. The weight range is stored in kilograms and
 * converted to pounds when a non-metric unit system is asked for, so callers compare values in
 * their own unit.
 */
using PeldaRia.Utils.Units;

namespace Sydenor.Backend.User
{
    /// <summary>
    /// Ranges the rider's profile values must lie in: FTP in watts, weight in kilograms.
    /// </summary>
    public static class UserConstants
    {
        /// <summary>
        /// Both bounds are inclusive: IsValid accepts 50 and 999 but rejects 49 and 1000.
        /// </summary>
        public static readonly FtpRange MmdFtp = new FtpRange(50, 999);
        public static readonly WeightRange MmdWeight = new WeightRange(30f, 250f);

        public sealed class FtpRange
        {
            public int Min { get; }
            public int Max { get; }

            public FtpRange(int min, int max)
            {
                Min = min;
                Max = max;
            }

            public bool IsValid(int ftp) => ftp >= Min && ftp <= Max;
        }

        public sealed class WeightRange
        {
            public float Min { get; }
            public float Max { get; }

            public WeightRange(float min, float max)
            {
                Min = min;
                Max = max;
            }

            public float GetMin(UnitSystem unitSystem) => InUnitSystem(Min, unitSystem);
            public float GetMax(UnitSystem unitSystem) => InUnitSystem(Max, unitSystem);

            /// <summary>The value is in the given unit system's unit (kilograms or pounds).</summary>
            public bool IsValid(float weight, UnitSystem unitSystem = UnitSystem.Metric) =>
                weight >= GetMin(unitSystem) && weight <= GetMax(unitSystem);

            /// <summary>
            /// Metric returns the stored kilograms, and every other unit system gets pounds, so
            /// with English the 30 kg minimum becomes about 66 lb.
            /// </summary>
            private static float InUnitSystem(float kilograms, UnitSystem unitSystem) =>
                unitSystem == UnitSystem.Metric ? kilograms : (float)((double)kilograms).ConvertMass(Unit.Kilogram, Unit.Pound);
        }
    }
}
