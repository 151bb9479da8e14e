using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Dialog;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Subscription.Command
{
    public static class SubscriptionDialogFactory
    {
        /// <summary>
        /// Where the account portal is not opened: the subscription title and message, closed by
        /// its button or escape.
        /// </summary>
        public static Design3Dialog CreateSubscriptionInfoDialog()
        {
            var dialog = UIRect.Create<Design3Dialog>();
            dialog.SetTitle(I18n.Other.Get("subscriptionDialogTitle").ToUpper());
            dialog.SetMessage(I18n.Get("BuySubscriptionMessage"));
            dialog.SetCancellable();
            dialog.AddButton(I18n.General.Get("okButton", true), DialogActionStyle.Default, dialog.HideDialog);
            return dialog;
        }
    }
}
