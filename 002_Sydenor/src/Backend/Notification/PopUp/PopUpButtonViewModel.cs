/*
 * Describes one pop-up button: its label, optional icon, the impression it reports and the
 * asynchronous action run on click, whose bool result tells whether the action succeeded. All
 * values are set only in the constructor.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Notification.Model;

namespace Sydenor.Backend.Notification.PopUp
{
    public class PopUpButtonViewModel
    {
        public Func<Task<bool>> Action { get; private set; }

        public string Text { get; private set; }

        public string IconUrl { get; private set; }

        public NotificationImpression Impression { get; private set;}

        public PopUpButtonViewModel(Func<Task<bool>> action, string buttonText, string iconUrl = null, NotificationImpression impression = NotificationImpression.None)
        {
            Action = action;
            Text = buttonText;
            IconUrl = iconUrl;
            Impression = impression;
        }
    }
}
