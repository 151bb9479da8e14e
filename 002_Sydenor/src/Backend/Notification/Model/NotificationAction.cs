/*
 * Wraps one action of a notification, such as a button, for the UI layer. It copies the contract's
 * text, press text, link and impression, and sorts the link into an in-app deep link, a web link,
 * or neither.
 */
using System;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Http.DeepLink.Messages;

namespace Sydenor.Backend.Notification.Model
{
    public class NotificationAction
    {
        public string Text { get; }
        public string OnPressText { get; }
        public string ActionUrl { get; }
        public NotificationImpression Impression { get; }

        // An app link opens inside the app; any other absolute link opens in a browser.
        public bool IsDeeplink => ActionUrl != null && ActionUrl.StartsWith(BaseSydenorDeepLinkMessage.SydenorUriScheme + ":", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// A null or empty link is neither kind, so an action without a link opens nothing.
        /// </summary>
        public bool IsWebLink => !string.IsNullOrEmpty(ActionUrl) && !IsDeeplink;

        /// <summary>
        /// Reads data without a null check, so data must not be null.
        /// </summary>
        public NotificationAction(NotificationActionContractData data)
        {
            Text = data.Text;
            OnPressText = data.OnPressText;
            ActionUrl = data.AppActionUrl;
            // Converts through int, so the contract's impression values must match the model's by
            // number.
            Impression = (NotificationImpression)(int)data.Impression;
        }
    }
}
