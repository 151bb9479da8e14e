/*
 * Data for a marketing dialog: title, message, image URL, primary and secondary buttons, and the
 * analytics id for its close button.
 */
using Sydenor.UI.Sys.RemoteAnalytics.Model;

namespace Sydenor.UI.Common.Dialog.Marketing
{
    public interface IMarketingDialogViewModel
    {
        string Title { get; }
        string Message { get; }
        string ImageUrl { get; }
        MarketingButtonViewModel PrimaryButton { get; }
        MarketingButtonViewModel SecondaryButton { get; }
        AnalyticsComponentButtonId CloseButtonAnalyticsId { get; }
    }
}
