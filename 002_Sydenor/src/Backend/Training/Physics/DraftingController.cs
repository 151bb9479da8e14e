using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Training.Physics
{
    /// <summary>
    /// How well the main rider sits in the slipstream of the riders ahead. Factor is the quality
    /// of the position (0 = no draft, 1 = right on a wheel); the share of air resistance saved is
    /// Factor × MaxAirSaving. Distances are metres along the route, lanes are lane widths.
    /// </summary>
    public partial class DraftingController
    {
        // A rider right on a wheel saves this share of the air resistance.
        public const double MaxAirSaving = 0.35;

        // Gap (m) between the front wheel and the wheel ahead: full draft up to FullDraftGap, none
        // beyond MaxDraftGap.
        private const double BikeLength = 1.8;
        private const double FullDraftGap = 1.0;
        private const double MaxDraftGap = 8.0;

        // Side offset (lane widths): full draft up to FullDraftLane, none beyond MaxDraftLane.
        private const double FullDraftLane = 0.3;
        private const double MaxDraftLane = 1.0;

        private readonly RiderPhysics physicalModel;

        public DraftingController(int mainRiderId, RiderPhysics physicalModel)
        {
            MainRiderId = mainRiderId;
            this.physicalModel = physicalModel;
        }

        public int MainRiderId { get; }

        /// <summary>Riders that give no draft, e.g. replays of past rides.</summary>
        public HashSet<int> ExcludedRiderIds { get; } = new();

        public double Factor { get; private set; }

        public bool IsDraftingActive => Factor > 0;

        /// <summary>Share of the air resistance saved now.</summary>
        public double AirSaving => Factor * MaxAirSaving;

        /// <summary>The share of air resistance taken off what the trainer is told to simulate.</summary>
        public double FactorForResistanceControl => AirSaving;

        /// <summary>Power (W) the draft saves at the current speed.</summary>
        public double PowerSaving { get; private set; }

        /// <summary>PowerSaving as a percentage of the power needed at this speed without draft.</summary>
        public double PowerPercentSaving { get; private set; }

        public void Reset()
        {
            Factor = 0;
            PowerSaving = 0;
            PowerPercentSaving = 0;
        }

        /// <summary>
        /// Takes the best slipstream among the riders given as (id, route distance ahead of the
        /// main rider, lane offset from it); riders behind or excluded give none.
        /// </summary>
        public void Update(double slope, double speed, IEnumerable<(int id, double distanceAhead, double laneOffset)> riders)
        {
            double best = 0;
            foreach (var (id, distanceAhead, laneOffset) in riders)
            {
                if (id == MainRiderId || ExcludedRiderIds.Contains(id) || distanceAhead <= 0)
                    continue;
                best = Math.Max(best, GetPositionFactor(distanceAhead, laneOffset));
            }

            Factor = best;
            UpdateSaving(slope, speed);
        }

        public static double GetPositionFactor(double distanceAhead, double laneOffset)
        {
            var gap = distanceAhead - BikeLength;
            if (gap < 0 || gap >= MaxDraftGap)
                return 0;
            var gapFactor = gap <= FullDraftGap ? 1 : 1 - (gap - FullDraftGap) / (MaxDraftGap - FullDraftGap);
            var side = Math.Abs(laneOffset);
            var sideFactor = side <= FullDraftLane ? 1 : Math.Max(0, 1 - (side - FullDraftLane) / (MaxDraftLane - FullDraftLane));
            return gapFactor * sideFactor;
        }

        private void UpdateSaving(double slope, double speed)
        {
            if (Factor <= 0 || speed <= 0 || physicalModel == null)
            {
                PowerSaving = 0;
                PowerPercentSaving = 0;
                return;
            }

            var air = physicalModel.GetCw(slope, 0) * speed * speed;
            PowerSaving = air * AirSaving * speed / physicalModel.Bike.DrivetrainEfficiency;
            var needed = physicalModel.GetOpposingForce(speed, slope).Total * speed / physicalModel.Bike.DrivetrainEfficiency;
            PowerPercentSaving = needed > 0 ? Math.Clamp(100 * PowerSaving / needed, 0, 100) : 0;
        }
    }
}
