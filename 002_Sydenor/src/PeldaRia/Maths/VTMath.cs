using System;

namespace PeldaRia.Maths
{
    /// <summary>
    /// Interpolation helpers. Nothing is clamped unless the name says so.
    /// </summary>
    public static class VTMath
    {
        public static double Lerp(double a, double b, double t) => a + (b - a) * t;

        public static float Lerp(float a, float b, float t) => a + (b - a) * t;

        /// <summary>
        /// The value at x on the line through (x0, y0) and (x1, y1).
        /// </summary>
        public static double Lerp(double x0, double y0, double x1, double y1, double x) => Lerp(y0, y1, InverseLerp(x0, x1, x));

        public static float Lerp(float x0, float y0, float x1, float y1, float x) => Lerp(y0, y1, InverseLerp(x0, x1, x));

        public static double InverseLerp(double a, double b, double value) => a == b ? 0 : (value - a) / (b - a);

        public static float InverseLerp(float a, float b, float value) => a == b ? 0 : (value - a) / (b - a);

        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;

        public static int RoundToInt(double value) => (int)Math.Round(value, MidpointRounding.AwayFromZero);

        public static double Clamp01(double value) => Clamp(value, 0d, 1d);

        public static float Clamp01(float value) => Clamp(value, 0f, 1f);

        public static int RountToInt(double value) => RoundToInt(value);

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        public static bool InBounds(this double value, double min, double max) => value >= min && value <= max;

        /// <summary>
        /// The smallest multiple of step at or above value, e.g. 230 with step 100 gives 300.
        /// </summary>
        public static int Ceil(this float value, int step) => (int)Math.Ceiling(value / step) * step;
    }
}
