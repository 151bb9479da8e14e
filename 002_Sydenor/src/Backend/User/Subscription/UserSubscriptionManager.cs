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
    /// Holds the user's subscription. The subscription server is not part of this build: the
    /// state it reads is unpaid, with the device limit asked of IDeviceSubscriptionManager.
    /// </summary>
    public class UserSubscriptionManager : IUserSubscriptionManager
    {
        private readonly IDeviceSubscriptionManager deviceSubscriptionManager;
        private readonly ICurrentDateTimeProvider dateTimeProvider;

        public UserSubscription UserSubscription { get; private set; }

        /// <summary>
        /// No in-app store is part of this build, so no plan is offered.
        /// </summary>
        public IReadOnlyList<InAppSubscriptionPlan> InAppSubscriptionPlans => Array.Empty<InAppSubscriptionPlan>();

        public UserSubscriptionManager(IBffSubscriptionClient bffSubscriptionClient, IOAuthTokenProvider authTokenProvider, IDeviceSubscriptionManager deviceSubscriptionManager,
            ICurrentDateTimeProvider dateTimeProvider, IClock clock, ISydenorCacheBuilderFactory cacheBuilderFactory)
        {
            this.deviceSubscriptionManager = deviceSubscriptionManager;
            this.dateTimeProvider = dateTimeProvider;
        }

        public async Task<UserSubscription> GetUserSubscriptionAsync(bool forceFresh = false)
        {
            if (UserSubscription != null && !forceFresh)
            {
                return UserSubscription;
            }

            var deviceAllowed = await deviceSubscriptionManager.GetDeviceAllowedAsync();
            UserSubscription = UserSubscription.Unpaid(dateTimeProvider.GetNow(), deviceAllowed);
            IoC.Get<IEventAggregator>()?.PublishOnUIThread(new UserSubscriptionUpdatedMessage(UserSubscription));
            return UserSubscription;
        }
    }
}
