/*
 * A dialog action that also carries the analytics id for its button, so the dialog that creates
 * buttons can attach analytics to it. Construction refuses a null id.
 */
using System;
using Sydenor.UI.Sys.RemoteAnalytics.Model;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Common.Dialog.Marketing
{
    public class DialogActionWithAnalytics : DialogAction
    {
        public AnalyticsComponentButtonId AnalyticsButtonId { get; }

        public DialogActionWithAnalytics(string title,
                                         DialogActionStyle style,
                                         AnalyticsComponentButtonId analyticsButtonId,
                                         Action action)
            : base(title, style, action)
        {
            // A null id throws during construction, so a button without analytics must use a plain
            // DialogAction instead.
            AnalyticsButtonId = analyticsButtonId
                                ?? throw new ArgumentNullException("analyticsButtonId should not be null for DialogActionWithAnalytics");
        }
    }
}
