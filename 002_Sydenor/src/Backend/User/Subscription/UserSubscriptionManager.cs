/*
 * Fetches the subscription and the device permission and combines them into a UserSubscription.
 * The result is cached and announced on the event aggregator each time it is fetched fresh.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ArApp.Bff.Client;
using Caliburn.Micro;
using Sydenor.Backend.Auth.AuthService;
using Sydenor.Backend.Cache;
using Sydenor.Backend.User.Subscription.Model;
using Sydenor.Backend.Utils.DateTimeHelper;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.User.Subscription
{
    /// <summary>
    /// Holds the user's subscription as the back end tells it, with the device limit asked of
    /// IDeviceSubscriptionManager.
    /// </summary>
    public class UserSubscriptionManager : IUserSubscriptionManager
    {
        private readonly IBffSubscriptionClient bffSubscriptionClient;
        private readonly IDeviceSubscriptionManager deviceSubscriptionManager;
        private readonly ICurrentDateTimeProvider dateTimeProvider;

        /// <summary>
        /// Null until the first GetUserSubscriptionAsync call.
        /// </summary>
        public UserSubscription UserSubscription { get; private set; }

        /// <summary>
        /// No in-app store is part of this build, so no plan is offered.
        /// </summary>
        public IReadOnlyList<InAppSubscriptionPlan> InAppSubscriptionPlans => Array.Empty<InAppSubscriptionPlan>();

        public UserSubscriptionManager(IBffSubscriptionClient bffSubscriptionClient, IOAuthTokenProvider authTokenProvider, IDeviceSubscriptionManager deviceSubscriptionManager,
            ICurrentDateTimeProvider dateTimeProvider, IClock clock, ISydenorCacheBuilderFactory cacheBuilderFactory)
        {
            this.bffSubscriptionClient = bffSubscriptionClient;
            this.deviceSubscriptionManager = deviceSubscriptionManager;
            this.dateTimeProvider = dateTimeProvider;
        }

        public async Task<UserSubscription> GetUserSubscriptionAsync(bool forceFresh = false)
        {
            // A cached value is returned with no request and no message. forceFresh always queries
            // both the subscription and the device.
            if (UserSubscription != null && !forceFresh)
            {
                return UserSubscription;
            }

            // The two requests run one after the other. An exception from either leaves the
            // previous value in place.
            var data = await bffSubscriptionClient.GetSubscriptionAsync();
            var deviceAllowed = await deviceSubscriptionManager.GetDeviceAllowedAsync();
            // A null answer is treated as an unpaid user. In both cases expiry is judged against
            // the provider's current time.
            UserSubscription = data == null
                ? UserSubscription.Unpaid(dateTimeProvider.GetNow(), deviceAllowed)
                : new UserSubscription(dateTimeProvider.GetNow(), data.ValidUntil, data.HasAvailableSubscription, data.IsPaused, data.IsInTrial, data.IsYearlySubscription, deviceAllowed);
            // Published on every fresh fetch, never on a cached return. The null check skips
            // publishing when IoC returns no aggregator.
            IoC.Get<IEventAggregator>()?.PublishOnUIThread(new UserSubscriptionUpdatedMessage(UserSubscription));
            return UserSubscription;
        }
    }
}
