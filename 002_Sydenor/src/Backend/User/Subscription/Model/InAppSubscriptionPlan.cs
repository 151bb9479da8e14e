namespace Sydenor.Backend.User.Subscription.Model
{
    /// <summary>
    /// A subscription plan offered for purchase in the app, with its price in the store's currency.
    /// </summary>
    public class InAppSubscriptionPlan
    {
        public decimal Price { get; set; }
        public string CurrencyCode { get; set; }
    }
}
