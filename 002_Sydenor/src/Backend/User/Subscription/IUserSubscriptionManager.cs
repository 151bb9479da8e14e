/*
 * Exposes the user subscription and the in-app plans as properties, plus an async fetch whose
 * forceFresh flag defaults to false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.User.Subscription.Model;

namespace Sydenor.Backend.User.Subscription
{
    public interface IUserSubscriptionManager
    {
        UserSubscription UserSubscription { get; }
        IReadOnlyList<InAppSubscriptionPlan> InAppSubscriptionPlans { get; }
        Task<UserSubscription> GetUserSubscriptionAsync(bool forceFresh = false);
    }
}
