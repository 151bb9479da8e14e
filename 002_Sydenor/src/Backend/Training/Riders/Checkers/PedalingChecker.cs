/*
 * Decides from the bike device set's current samples whether the user is pedalling, and keeps an
 * active or inactive state with separate delays for each direction. The owner calls CheckActivity
 * repeatedly. Each call records whether power or cadence is positive and flips the state once
 * movement has lasted activeTime, or stillness has lasted inactiveTime. Reset sets the state
 * directly without raising ActivityChangedAction, and only SetActive raises it.
 */
using System;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Backend.Training.Riders.Checkers
{
    /// <summary>
    /// Watches the bike's valid power and cadence samples. The state turns inactive once the user
    /// has not pedalled for inactiveTime, and active once the user has pedalled for activeTime.
    /// Each change is handed to ActivityChangedAction.
    /// </summary>
    public class PedalingChecker : IMotionChecker
    {
        /// <summary>
        /// IsLongInactive becomes true when the inactive state has lasted at least this long.
        /// </summary>
        public static readonly TimeSpan LongInactiveTime = TimeSpan.FromMinutes(20);

        private readonly DeviceSetManager deviceSetManager;
        private readonly TimeSpan inactiveTime;
        private readonly TimeSpan activeTime;
        private TimeSpan stateSince;
        private TimeSpan? lastMoving;
        private TimeSpan? movingSince;

        /// <summary>
        /// With the default activeTime of zero, the first check that sees movement makes the
        /// checker active.
        /// </summary>
        public PedalingChecker(DeviceSetManager deviceSetManager, TimeSpan inactiveTime, TimeSpan activeTime = default)
        {
            this.deviceSetManager = deviceSetManager;
            this.inactiveTime = inactiveTime;
            this.activeTime = activeTime;
            // The checker starts inactive, timed from construction.
            Reset(false);
        }

        public bool IsActive { get; private set; }

        public bool IsLongInactive => !IsActive && Clock.Now - stateSince >= LongInactiveTime;

        public Action<bool> ActivityChangedAction { get; set; }

        /// <summary>
        /// For example, with an inactiveTime of 5 s and the last movement at 100 s, the first still
        /// check at 105 s or later turns the checker inactive.
        /// </summary>
        public void CheckActivity()
        {
            var now = Clock.Now;
            if (IsMoving())
            {
                lastMoving = now;
                // movingSince keeps the start of the current unbroken run of movement.
                movingSince ??= now;
                if (!IsActive && now - movingSince.Value >= activeTime) SetActive(true, now);
            }
            else
            {
                // Any still sample clears the run, so turning active needs activeTime of
                // uninterrupted pedalling.
                movingSince = null;
                if (IsActive && (lastMoving == null || now - lastMoving.Value >= inactiveTime)) SetActive(false, now);
            }
        }

        public void Reset(bool active)
        {
            IsActive = active;
            stateSince = Clock.Now;
            // Resetting to active counts as movement now, so the inactive countdown starts from
            // the reset.
            lastMoving = active ? stateSince : null;
            movingSince = null;
        }

        /// <summary>
        /// Either a positive power or a positive cadence counts as moving.
        /// </summary>
        protected virtual bool IsMoving() => IsPositive(SydenorAttribute.Power) || IsPositive(SydenorAttribute.Cadence);

        private bool IsPositive(SydenorAttribute attribute)
        {
            var sample = deviceSetManager?.BikeDeviceSet?.CurrentValue(attribute);
            // A missing device set, a missing sample or an invalid sample counts as not moving.
            return sample != null && TrainingSampleValidator.IsValid(sample) && sample.Value > 0;
        }

        private void SetActive(bool active, TimeSpan now)
        {
            IsActive = active;
            stateSince = now;
            ActivityChangedAction?.Invoke(active);
        }
    }
}
