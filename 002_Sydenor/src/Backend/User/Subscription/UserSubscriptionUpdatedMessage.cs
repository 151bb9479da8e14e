/*
 * Holds the user's current subscription, set once in the constructor and exposed through a
 * read-only property.
 */
using Sydenor.Backend.User.Subscription.Model;

namespace Sydenor.Backend.User.Subscription
{
    public class UserSubscriptionUpdatedMessage
    {
        public UserSubscription CurrentUserSubscription { get; }

        public UserSubscriptionUpdatedMessage(UserSubscription currentUserSubscription)
        {
            CurrentUserSubscription = currentUserSubscription;
        }
    }
}
