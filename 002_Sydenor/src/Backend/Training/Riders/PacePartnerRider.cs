/*
 * Simulates a computer-controlled pace partner that rides the route by physics. Its power comes
 * either from a recorded pass, turned into a distance-to-power spline, or from a fixed W/kg times
 * Weight. UpdateCurrentValues works out power each frame, scaling it by a smoothed rampFactor and
 * applying optional noise and a downhill cap, then derives speed, distance and finish time.
 * AdjustUp, AdjustDown and SetNewOriginalPower change the target W/kg through SwitchRiderPass.
 * That method fetches the closest recorded pass on a background thread, swaps the spline, and then
 * notifies AdjustingTargetPower on the main thread. A 1.2 second window after each switch blocks
 * further unforced switches and pauses out-of-range timing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.PacePartner.Model;
using Sydenor.Backend.Training.Riders.Settings;
using PeldaRia.Maths.Spline;
using PeldaRia.Trajectories;
using PeldaRia.Utils.Threading;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    public class PacePartnerRider : SydenorRider, IRouteRider
    {
        // State
        private int adjusting;
        /// <summary>
        /// While set, power and rampFactor are held at 0, so the rider coasts to a stop under
        /// physics.
        /// </summary>
        private bool forceStopped;
        private float currentWkg;

        private bool isOutOfRange;

        // Skip out of range calculation for this time region.
        private float ignoreOutOfRangeCalculationTime;

        /// <summary>
        /// Factor from 0 to 1 that scales target power so the rider eases into effort;
        /// rampFactorVelocity is SmoothDamp's working state.
        /// </summary>
        private float rampFactor;
        private float rampFactorVelocity;

        /// <summary>
        /// Replaced on every pass switch; a forced switch cancels the previous one's fetch first.
        /// </summary>
        private CancellationTokenSource switchCts;

        private readonly PacePartnerPassTable passTable;
        private readonly bool useFixedPower;
        private readonly bool applyPowerNoise;

        public int Id
        {
            get => riderId;
            set => riderId = value;
        }

        public Trajectory Route { get; }
        public double RouteDistance { get; set; }

        private double Power { get; set; }

        private double Cadence { get; set; }

        public double LapDistance => RouteDistance;

        public bool IsAtFinish => RouteDistance >= Route.Length;
        
        public double FinishTime { get; private set; }

        public override string NameShort => Username;
        public override string NameLong => Username;

        public bool HiddenInRiderListViews { get; set; }

        public UserAvatarSetup AvatarSetup { get; }

        /// <summary>
        /// Used to tell effect manager to not activate leader-like effects when attacking the priority rider
        /// </summary>
        public bool IsPriorityRider { get; set; }

        /// <summary>
        /// Range: -0.5 - 0.5
        /// </summary>
        public float AdjustmentWkg => currentWkg - OriginalWkg;

        public float OutOfRangeTime { get; private set; }
        public float OriginalWkg { get; private set; }

        private LinearSpline DistancePowerSpline { get; set; }

        public int PacePartnerId { get; }
        public double RealityLevel { get; set; } = 1;

        /// <summary>
        /// Driving force of power target is being updated by this rider.
        /// Tell from the old value to the new value.
        /// </summary>
        public Action<(float oldValue, float newValue)> AdjustingTargetPower { get; set; }

        public PacePartnerRider(PacePartnerRiderSettings settings) : base(settings)
        {
            Route = settings.Route;
            // Pace partners have no real account, so a uid is made up from the user name.
            FirebaseUid = $"pace-partner-{settings.UserName}-firebaseUid";
            Ftp = settings.PacePartner.Ftp;
            OriginalWkg = settings.PacePartner.Wkg;
            currentWkg = settings.PacePartner.Wkg;

            passTable = settings.PacePartner.PassTable;
            PacePartnerId = settings.PacePartner.Id;
            applyPowerNoise = settings.ApplyPowerNoise;

            useFixedPower = settings.UseFixedPower;
            // A spline is built only for recorded-power mode and only when an initial pass exists;
            // otherwise power is NaN until a switch supplies one.
            if (!useFixedPower && settings.PacePartner.InitialPass != null)
            {
                InitializeSplines(settings.PacePartner.InitialPass.Timeseries, settings.Route);
            }

            // Fixed-power partners start with no power and ramp up; recorded-power partners start
            // at full power.
            rampFactor = useFixedPower ? 0 : 1;

            Username = settings.UserName;
            Gender = settings.Gender;
            AvatarUrl = settings.AvatarUrl;
            AvatarSetup = settings.AvatarSetup;
            Speed = settings.InitialSpeed;
            RouteMaxSpeed = settings.RouteMaxSpeed;
            FinishTime = Double.MaxValue;
        }

        public void SetOutOfRange(bool outOfRange = true)
        {
            isOutOfRange = outOfRange;
            // Clearing the flag also resets the accumulated out-of-range time.
            if (!isOutOfRange)
            {
                OutOfRangeTime = 0;
            }
        }

        public void AdjustUp(IRouteManager routeManager)
        {
            // Steps of 0.1 W/kg; a result outside 1..5.5 is rejected inside SwitchRiderPass, for
            // example 5.5 + 0.1.
            SwitchRiderPass(routeManager, currentWkg + 0.1f).AsyncCall();
        }

        public void AdjustDown(IRouteManager routeManager)
        {
            SwitchRiderPass(routeManager, currentWkg - 0.1f).AsyncCall();
        }

        public void SetNewOriginalPower(IRouteManager routeManager, float targetWkg)
        {
            // The equality check uses the unclamped target, and the forced switch then uses the
            // clamped value as the new baseline.
            if (Mathf.Approximately(OriginalWkg, targetWkg))
            {
                return;
            }

            OriginalWkg = Math.Clamp(targetWkg, 1f, 5.5f);
            SwitchRiderPass(routeManager, OriginalWkg, true).AsyncCall();
        }

        /// <summary>
        /// Returns early if the fixed-power path is used, which runs synchronously on the caller's
        /// thread.
        /// </summary>
        private async Task SwitchRiderPass(IRouteManager routeManager, float newTarget, bool force = false)
        {
            float oldValue = currentWkg;
            if (useFixedPower)
            {
                SwitchRiderPassAsFixedPower(newTarget, force);
                return;
            }

            // Everything below runs off the main thread until MainThreadAsync at the end.
            await Awaitable.BackgroundThreadAsync();

            // Adjusting, forcing updates or post-threshold backoff
            CancellationToken ct;
            bool lockAcquired;

            // A forced switch cancels any fetch in progress and goes ahead whether or not the flag
            // was free. It clears the flag at the end only if it was the one that set it.
            if (force)
            {
                // Forced update cancellation is for stopping active calculations and running this force update instead.
                switchCts?.Cancel();
                switchCts = new CancellationTokenSource();
                ct = switchCts.Token;

                lockAcquired = Interlocked.CompareExchange(ref adjusting, 1, 0) == 0;
                SetOutOfRange(false);
            }
            else
            {
                // Otherwise just skip if out of range or not finished with adjusting.
                if (ignoreOutOfRangeCalculationTime > 0)
                {
                    return;
                }

                lockAcquired = Interlocked.CompareExchange(ref adjusting, 1, 0) == 0;
                if (!lockAcquired)
                {
                    return;
                }

                // Non-cancelable updates to not move the rider in a bad state.
                // Just let it finish regardless.
                switchCts = new CancellationTokenSource();
                ct = switchCts.Token;
            }

            try
            {
                // Range and lookup failures return through finally, which clears the flag, and no
                // event is raised.
                if (newTarget is < 1f or > 5.5f)
                {
                    return;
                }

                PacePartnerPassMetaData pacePartnerPassMetaData = passTable.GetClosestPass(newTarget);

                if (pacePartnerPassMetaData == null)
                {
                    return;
                }

                PacePartnerPass pacePartnerPass = await routeManager.FetchPacePartnerPassAsync(
                    pacePartnerPassMetaData.TimeseriesUrl,
                    ct);

                // A fetch result that arrives after cancellation is discarded so that an older
                // request cannot override a forced one.
                if (pacePartnerPass == null || ct.IsCancellationRequested)
                {
                    return;
                }

                currentWkg = newTarget;
                InitializeSplines(pacePartnerPass.Timeseries, Route);
                SetOutOfRange(false);
                // Opens the grace window that suppresses unforced switches and out-of-range timing
                // right after a change.
                ignoreOutOfRangeCalculationTime = 1.2f;
            }
            finally
            {
                if (lockAcquired)
                {
                    Interlocked.Exchange(ref adjusting, 0);
                }
            }

            // Control returns to the main thread before the callback, which fires only if the W/kg
            // actually changed.
            await Awaitable.MainThreadAsync();
            if (!Mathf.Approximately(oldValue, currentWkg))
            {
                AdjustingTargetPower?.Invoke((oldValue, currentWkg));
            }
        }
        /// <summary>
        /// Handles switching pass when the Pace partner is in fixed power mode.
        /// Removes the need to fetch the pass from BFF
        /// This is implemented for the rejoining scenario in multiplayer.
        /// Do not use this if the rider should finish the race within the recorded time.
        /// </summary>
        /// <param name="newTarget">The new wkg target to have on the rider</param>
        /// <param name="force">If set, overrides the adjusting time lock</param>
        private void SwitchRiderPassAsFixedPower(float newTarget, bool force = false)
        {
            // Mirrors the checks in SwitchRiderPass without a fetch or lock: the grace window can
            // be bypassed by force, and targets outside 1..5.5 are ignored.
            float oldValue = currentWkg;
            if (force)
            {
                // If Forced update, go straight into the switch logic even if time is not greated than configured
                SetOutOfRange(false);
            }
            else if (ignoreOutOfRangeCalculationTime > 0)
            {
                return;
            }

            if (newTarget is < 1f or > 5.5f)
            {
                return;
            }
            currentWkg = newTarget;
            SetOutOfRange(false);
            ignoreOutOfRangeCalculationTime = 1.2f;
            if (!Mathf.Approximately(oldValue, currentWkg))
            {
                AdjustingTargetPower?.Invoke((oldValue, currentWkg));
            }
        }

        /// <summary>
        /// Positive when the partner is ahead; 50 ahead at speed 10 gives 5. A stopped or reversing
        /// partner gives infinity.
        /// </summary>
        public double GetTimeGapTo(double mainRiderDistance)
        {
            double dist = RouteDistance - mainRiderDistance;
            if (Speed <= 0) return double.PositiveInfinity;
            return dist / Speed;
        }

        public void BackToStart()
        {
            RouteDistance = 0;
            Speed = 0;

            // Full ramp with no velocity, so the restarted partner rides at full target power
            // straight away.
            rampFactor = 1;
            rampFactorVelocity = 0;

            FinishTime = Double.MaxValue;
        }

        public void SetMultiLap(int _, double __)
        {
            throw new NotSupportedException("Pace partner riders are not supported for multi-lap event trainings!");
        }

        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            return attribute switch
            {
                SydenorAttribute.Latitude => this.Route?.GetLatLon(RouteDistance).x ?? double.NaN,
                SydenorAttribute.Longitude => this.Route?.GetLatLon(RouteDistance).y ?? double.NaN,
                SydenorAttribute.Distance => RouteDistance,
                SydenorAttribute.Power => Power,
                SydenorAttribute.Speed => Speed,
                SydenorAttribute.Cadence => Cadence,
                _ => double.NaN
            };
        }

        public void TryStop(bool shouldStop = true)
        {
            forceStopped = shouldStop;
        }

        public void TeleportTo(double routeDistance)
        {
            // Clamped to the route, and the ramp is set to full so the partner keeps its power
            // after the jump.
            RouteDistance = Math.Clamp(routeDistance, 0f, Route.Length);
            rampFactor = 1f;
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            // Steps that are non-positive or a second or longer are skipped entirely, which leaves
            // the partner frozen for that frame.
            if (deltaTrainingTime <= 0 || deltaTrainingTime >= 1f) return;

            if (forceStopped)
            {
                rampFactor = 0f;
                rampFactorVelocity = 0;
            }
            else if (rampFactor < 1)
            {
                // Eases the ramp toward 1 with a 5 second smooth time; it is snapped to 1 once
                // above 0.99 so it cannot creep forever.
                rampFactor = Mathf.SmoothDamp(current: rampFactor, 1, ref rampFactorVelocity,
                    smoothTime: 5f,
                    maxSpeed: float.PositiveInfinity, deltaTime: (float)deltaTrainingTime);
            }

            if (rampFactor > 0.99f)
            {
                rampFactor = 1;
                rampFactorVelocity = 0;
            }

            double slope = Route.GetSlope(RouteDistance);
            if (ignoreOutOfRangeCalculationTime > 0)
            {
                ignoreOutOfRangeCalculationTime -= (float)deltaTrainingTime;
            }
            else if (isOutOfRange && slope > -0.01)
            {
                OutOfRangeTime += (float)deltaTrainingTime;
            }

            if (forceStopped)
            {
                Power = 0;
            }
            else
            {
                // A NaN target (no spline yet) gives 0 power. Example: target 250, noise 1.01 and
                // ramp 0.5 give 126.25 before the downhill cap.
                double targetPower =
                    useFixedPower ? currentWkg * Weight : DistancePowerSpline?.Y(RouteDistance) ?? double.NaN;
                double powerNoise = !double.IsNaN(targetPower) ? targetPower * GetPowerNoise() * rampFactor : 0;
                Power = TryLimitPower(Speed, powerNoise, slope);
            }

            // Only climbs are scaled by RealityLevel, making them easier or harder; descents keep
            // their full slope.
            if (slope > 0)
            {
                slope *= RealityLevel;
            }

            double speed = PhysicalModel.CalculateSpeed(Speed, Power, slope, 0, deltaTrainingTime);

            Speed = TryApplyBraking(speed, RouteDistance);

            var oldDistance = RouteDistance;
            double trajLength = Route.Length;
            double deltaDistance = Speed * deltaTrainingTime;
            RouteDistance += deltaDistance;

            RouteDistance = Math.Min(RouteDistance, trajLength);

            // Cadence is a fixed 80 whenever power is positive and 0 otherwise.
            Cadence = Power <= 0 ? 0 : 80;
            // Capping RouteDistance at the route length makes this crossing test, and the finish
            // time, happen only once.
            if (oldDistance < trajLength && RouteDistance >= trajLength)
            {
                FinishTime = TrainingTime + StartTimeOffset;
            }
        }

        public override bool SupportAttribute(SydenorAttribute attribute)
            => attribute == SydenorAttribute.Distance
               || attribute == SydenorAttribute.Power
               || attribute == SydenorAttribute.Speed
               || attribute == SydenorAttribute.Cadence;

        private void InitializeSplines(IReadOnlyDictionary<SydenorAttribute, List<double>> timeSeries, Trajectory trajectory)
        {
            LinearSpline distanceToPowerLinearSpline;

            distanceToPowerLinearSpline = new LinearSpline();

            // The indexer throws if the distance series is missing; an empty series returns early
            // and keeps the previous spline.
            List<double> distanceSeries = timeSeries[SydenorAttribute.RouteDistance];
            timeSeries.TryGetValue(SydenorAttribute.Power, out List<double> powerSeries);

            int seriesLength = distanceSeries.Count;

            if (seriesLength <= 0) return;

            for (int i = 0; i < seriesLength; i++)
            {
                // Samples at or before the start or past the route end are skipped. With no power
                // series the loop adds nothing and an empty spline replaces the old one.
                if (distanceSeries[i] <= 0d || distanceSeries[i] > trajectory.Length) continue;
                if (powerSeries == null) continue;
                
                distanceToPowerLinearSpline.AddPoint(distanceSeries[i], powerSeries[i]);
            }

            DistancePowerSpline = distanceToPowerLinearSpline;
        }

        private double GetPowerNoise()
        {
            if (!applyPowerNoise)
            {
                return 1d;
            }

            // Perlin noise offset by PacePartnerId gives each partner its own slow drift of about
            // ±2.5% around the target as training time passes.
            return 1f + (Mathf.PerlinNoise(PacePartnerId * 13.3467f, (float)TrainingTime * 0.01f) - 0.5f) * 0.05f;
        }

        /// <summary>
        /// On descents above speed 17.22, power is capped at the opposing force at 19.1784 times
        /// that same figure, so the partner does not push beyond what that speed needs. A NaN power
        /// passes through unchanged because the comparison is false.
        /// </summary>
        private double TryLimitPower(double speed, double power, double slope)
        {
            if (slope >= 0) return power;
            if (speed <= 17.22d) return power;

            var forces = PhysicalModel.GetOpposingForce(19.1784, slope);
            double maxPower = Math.Max(0, forces.Total * 19.1784);

            if (!(power > maxPower)) return power;

            return Math.Max(0, maxPower);
        }

    }
}
