/*
 * Runs a debug rider through the ArtificialRouteRider update loop, overriding Move. Each step
 * reads power and cadence from the sample curves at the current training time. Speed comes from
 * the chosen source: the speed curve, SpeedFunc, or otherwise the physics on the unscaled slope.
 * RouteDistance then either follows RouteDistanceFunc or grows by speed × step. Finishing and lap
 * handling stay in the base class.
 */
using System;
using Sydenor.Backend.Route.TestRider;
using Sydenor.Backend.Training.Riders.Settings;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// A debug rider. Power and cadence follow its sample curves (repeated); speed comes from the
    /// power through the physics, from the speed curve, or from SpeedFunc; the distance grows with
    /// the speed or follows RouteDistanceFunc.
    /// </summary>
    public class TestRider : ArtificialRouteRider
    {
        private readonly TestRiderSamples powerSamples;
        private readonly TestRiderSamples speedSamples;
        private readonly TestRiderSamples cadenceSamples;
        private readonly int careerLevelIndex;

        public TestRider(TestRiderSettings settings) : base(settings)
        {
            FirebaseUid = settings.FirebaseUid;
            Username = settings.UserName;
            Gender = settings.Gender;
            CountryCode = settings.CountryCode;
            AvatarUrl = settings.AvatarUrl;
            careerLevelIndex = settings.CareerLevelIndex;
            powerSamples = settings.PowerSamples;
            speedSamples = settings.SpeedSamples;
            cadenceSamples = settings.CadenceSamples;
        }

        public TestRiderSpeedSource SpeedSource { get; set; }
        public TestRiderRouteDistanceSource RouteDistanceSource { get; set; }
        public Func<double> SpeedFunc { get; set; }
        public Func<double> RouteDistanceFunc { get; set; }
        public override int CareerLevelIndex => careerLevelIndex;
        public override string NameShort => Username;
        public override string NameLong => Username;

        /// <summary>
        /// Returns null for any attribute other than power, speed and cadence.
        /// </summary>
        public TestRiderSamples GetSamples(SydenorAttribute attribute) => attribute switch
        {
            SydenorAttribute.Power => powerSamples,
            SydenorAttribute.Speed => speedSamples,
            SydenorAttribute.Cadence => cadenceSamples,
            _ => null
        };

        /// <summary>
        /// Jumps the rider directly, for example to place it before a test.
        /// </summary>
        public void SetRouteDistance(double distance) => RouteDistance = distance;

        protected override void Move(double deltaTrainingTime)
        {
            // A missing curve gives 0 for that value.
            Power = powerSamples?.GetValue(TrainingTime, true) ?? 0;
            Cadence = cadenceSamples?.GetValue(TrainingTime, true) ?? 0;
            switch (SpeedSource)
            {
                case TestRiderSpeedSource.Speed:
                    Speed = speedSamples?.GetValue(TrainingTime, true) ?? 0;
                    break;
                case TestRiderSpeedSource.Custom:
                    Speed = SpeedFunc?.Invoke() ?? 0;
                    break;
                // Any source other than Speed and Custom uses the physics. Unlike the base Move,
                // this path does not scale the slope by RealityLevel or ForceReductionCoefficient.
                default:
                    var speed = PhysicalModel.CalculateSpeed(Speed, Math.Max(0, Power), Route.GetSlope(LapDistance),
                        DraftingParameter, deltaTrainingTime);
                    Speed = TryApplyBraking(Math.Max(0, speed), LapDistance);
                    break;
            }
            // Custom with a null RouteDistanceFunc falls back to integrating the speed.
            if (RouteDistanceSource == TestRiderRouteDistanceSource.Custom && RouteDistanceFunc != null)
            {
                RouteDistance = RouteDistanceFunc();
            }
            else
            {
                RouteDistance += Speed * deltaTrainingTime;
            }
        }
    }
}
