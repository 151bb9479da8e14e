/*
 * Returns BaseValue times Curve.Y at a time; with repeat, time is first wrapped modulo
 * Curve.Interval so the curve loops.
 */
using PeldaRia.Maths.Spline;

namespace Sydenor.Backend.Route.TestRider
{
    public class TestRiderSamples
    {
        public double BaseValue { get; set; }
        public LinearSpline Curve { get; set; }

        
        public TestRiderSamples()
        {
        }

        public TestRiderSamples(double baseValue, LinearSpline curve)
        {
            BaseValue = baseValue;
            Curve = curve;
        }


        public double GetValue(double time, bool repeat = false)
        {
            var t = time;

            if (repeat)
            {
                var d = Curve.Interval;
                // A non-positive interval leaves time as given instead of taking a modulo by zero.
                if (d > 0) t = time % d;
            }

            return BaseValue * Curve.Y(t);
        }
    }
}
