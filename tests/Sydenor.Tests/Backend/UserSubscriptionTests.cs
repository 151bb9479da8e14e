/*
 * Builds UserSubscription values from a running case and changes one or two constructor arguments
 * at a time to see which validity properties each one turns off, then checks the Unpaid factory.
 */
using System;
using Sydenor.Backend.User.Subscription.Model;
using Xunit;

namespace Sydenor.Tests.Backend
{
    public class UserSubscriptionTests
    {
        /// <summary>
        /// A fixed UTC instant keeps every start and end time independent of the clock the tests
        /// run on.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void SubscriptionIsValidOnlyWhileRunningUnpausedOnAnAllowedDevice()
        {
            var running = new UserSubscription(Now, Now.AddDays(1), true, false, false, false, true);
            Assert.True(running.IsValid);

            // Only the last argument differs from the running case, and that fails IsValid while
            // IsValidWithoutDeviceCheck still passes.
            var otherDevice = new UserSubscription(Now, Now.AddDays(1), true, false, false, false, false);
            Assert.False(otherDevice.IsValid);
            Assert.True(otherDevice.IsValidWithoutDeviceCheck);

            var ended = new UserSubscription(Now, Now, true, false, true, false, true);
            Assert.True(ended.IsExpired);
            Assert.False(ended.IsValid);
            Assert.False(ended.IsTrialActive);

            var paused = new UserSubscription(Now, Now.AddDays(1), true, true, false, false, true);
            Assert.False(paused.IsValidWithoutDeviceCheck);

            var unpaid = UserSubscription.Unpaid(Now, true);
            Assert.False(unpaid.IsValid);
            Assert.False(unpaid.HasAvailableSubscription);
        }
    }
}
