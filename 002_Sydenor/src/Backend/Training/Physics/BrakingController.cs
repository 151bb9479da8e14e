using System;
using Sydenor.Backend.Training.Route;
using PeldaRia.Video;

namespace Sydenor.Backend.Training.Physics
{
    /// <summary>
    /// The route's max speed from the curvature (1/m) of its trajectory, given per video frame: a
    /// curve of radius r is ridden at most at √(g·r·tan(lean)), and the speed drops towards a curve
    /// ahead at no more than the braking deceleration, so the rider brakes before the curve.
    /// </summary>
    public class BrakingController : IRouteMaxSpeed
    {
        private static double MaxLeanTangent = 0.47;
        private static double BrakingDeceleration = 2.5;
        private const double LookAheadDistance = 60;
        private const double Step = 1;

        private readonly float[] curvatures;
        private readonly IVideoSync videoSync;

        public BrakingController(float[] curvatures, IVideoSync videoSync)
        {
            this.curvatures = curvatures ?? Array.Empty<float>();
            this.videoSync = videoSync;
        }

        public double GetMaxSpeedAtDistance(double distance)
        {
            var max = double.PositiveInfinity;
            for (double ahead = 0; ahead <= LookAheadDistance; ahead += Step)
            {
                var curveSpeed = GetCurveSpeed(distance + ahead);
                if (double.IsInfinity(curveSpeed))
                    continue;
                max = Math.Min(max, Math.Sqrt(curveSpeed * curveSpeed + 2 * BrakingDeceleration * ahead));
            }

            return max;
        }

        /// <summary>Highest speed (m/s) through the curve at the distance; infinite on a straight.</summary>
        public double GetCurveSpeed(double distance)
        {
            if (curvatures.Length == 0 || videoSync == null)
                return double.PositiveInfinity;
            var frame = (int)Math.Round(videoSync.GetVideoFrameAtDistance((float)distance));
            var curvature = Math.Abs(curvatures[Math.Clamp(frame, 0, curvatures.Length - 1)]);
            return curvature > 0 ? Math.Sqrt(RiderPhysics.Gravity * MaxLeanTangent / curvature) : double.PositiveInfinity;
        }

        // Debug settings: deceleration (m/s²) and lean angle (°) choices, applied by RecalculatePropertiesDebug.
        public static readonly float[] DecelerationLimitValuesDebug = { 1f, 1.5f, 2f, 2.5f, 3f, 4f, 5f };
        public static readonly float[] MaxLeanAngleValuesDebug = { 15f, 20f, 25f, 30f, 35f, 40f };
        public static float DecelerationLimitDebug = 2.5f;
        public static float MaxLeanAngleDebug = 25f;

        public static void RecalculatePropertiesDebug()
        {
            BrakingDeceleration = DecelerationLimitDebug;
            MaxLeanTangent = Math.Tan(MaxLeanAngleDebug * Math.PI / 180);
        }
    }
}
