/*
 * Immutable message telling listeners whether the subscription web page link is still being
 * fetched.
 */
namespace Sydenor.UI.Subscription.Command
{
    public class SubscriptionWebPageLoadingStateMessage
    {
        public bool IsLoading { get; }
        
        public SubscriptionWebPageLoadingStateMessage(bool isLoading)
        {
            IsLoading = isLoading;
        }
    }
}
