/*
 * An immutable snapshot of the subscription, whose checks are derived from its stored flags.
 */
using System;

namespace Sydenor.Backend.User.Subscription.Model
{
    /// <summary>
    /// The user's subscription as read at one moment: expiry, pause, trial and the device limit.
    /// </summary>
    public class UserSubscription
    {
        public DateTime? ValidUntil { get; }
        public bool HasAvailableSubscription { get; }
        public bool IsPaused { get; }
        public bool IsInTrial { get; }
        public bool IsYearlySubscription { get; }
        public bool IsDeviceAllowed { get; }
        public bool IsExpired { get; }

        public bool IsValidWithoutDeviceCheck => !IsExpired && !IsPaused;
        /// <summary>
        /// IsExpired is true whenever ValidUntil is null, so an Unpaid snapshot is never valid,
        /// whatever IsDeviceAllowed says.
        /// </summary>
        public bool IsValid => IsValidWithoutDeviceCheck && IsDeviceAllowed;
        public bool IsTrialActive => IsInTrial && !IsExpired;

        public UserSubscription(DateTime now, DateTime? validUntil, bool hasAvailableSubscription, bool isPaused, bool isInTrial, bool isYearlySubscription, bool isDeviceAllowed)
        {
            ValidUntil = validUntil;
            HasAvailableSubscription = hasAvailableSubscription;
            IsPaused = isPaused;
            IsInTrial = isInTrial;
            IsYearlySubscription = isYearlySubscription;
            IsDeviceAllowed = isDeviceAllowed;
            // Expiry is fixed against now at construction. No date, or a date at or before now,
            // means expired, and the snapshot never becomes expired later on its own.
            IsExpired = !validUntil.HasValue || validUntil.Value <= now;
        }

        /// <summary>A user with no paid subscription.</summary>
        public static UserSubscription Unpaid(DateTime now, bool isDeviceAllowed) => new UserSubscription(now, null, false, false, false, false, isDeviceAllowed);
    }
}
