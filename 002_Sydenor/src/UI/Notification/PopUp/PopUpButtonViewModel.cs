/*
 * Holds what a pop-up button needs: its text, an optional icon path, the impression it records,
 * and an async action whose bool result reports success.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Notification.Model;

namespace Sydenor.UI.Notification.PopUp
{
    public class PopUpButtonViewModel
    {
        public Func<Task<bool>> Action { get; private set; }
        public string Text { get; private set; }
        public string IconUrl { get; private set; }
        public NotificationImpression Impression { get; private set; }

        public PopUpButtonViewModel(Func<Task<bool>> action, string buttonText, string iconUrl = null, NotificationImpression impression = NotificationImpression.None)
        {
            Action = action;
            Text = buttonText;
            IconUrl = iconUrl;
            Impression = impression;
        }
    }
}
