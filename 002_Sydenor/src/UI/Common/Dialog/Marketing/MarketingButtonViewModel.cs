/*
 * Immutable data for one dialog button: its label, its style, an optional link and an optional
 * analytics id, all set once in the constructor.
 */
using System;
using Sydenor.UI.Sys.RemoteAnalytics.Model;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Common.Dialog.Marketing
{
    public class MarketingButtonViewModel
    {
        public string Title { get; }
        public DialogActionStyle ActionStyle { get; }
        public Uri ActionUri { get; }
        public AnalyticsComponentButtonId AnalyticsId { get; }

        /// <summary>
        /// The link and the analytics id default to null. A null analytics id makes
        /// IconMarketingDialog create a plain action without analytics.
        /// </summary>
        public MarketingButtonViewModel(string title, DialogActionStyle style, Uri actionUri = null, AnalyticsComponentButtonId analyticId = null)
        {
            Title = title;
            ActionStyle = style;
            ActionUri = actionUri;
            AnalyticsId = analyticId;
        }
    }
}
