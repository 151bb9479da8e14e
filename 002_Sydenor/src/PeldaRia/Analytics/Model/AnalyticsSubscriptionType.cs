/*
 * Subscription states; Free is the default 0, and Unknown comes last.
 */
namespace PeldaRia.Analytics.Model
{
    public enum AnalyticsSubscriptionType
    {
        Free,
        Trial,
        Premium,
        Expired,
        Cancelled,
        Paused,
        Unknown
    }
}
