/*
 * Handles a deep-link request to show a web page. An empty or missing URL is ignored. On builds
 * that cannot open an external browser, the URL is shown as a QR code in a dialog. Otherwise the
 * URL is opened directly.
 */
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Sys.UserDeepLink;
using PeldaRia.UI;

namespace Sydenor.UI.Update.New {
    public class ShowWebsiteResolver : DeepLinkMessageResolverBase<ShowWebsiteDeepLinkMessage> {
        protected override void Resolve(ShowWebsiteDeepLinkMessage message){
            string url = message?.Url;
            if (string.IsNullOrEmpty(url)){
                return;
            }
            
            if (!AppConfig.CanUseExternalBrowser) {
                QRDialog dialog = UIRect.Create<QRDialog>();
                UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog, () => {
                    // The dialog's data is filled in by the callback passed with the show command,
                    // not before it is dispatched.
                    dialog.SetData(QRDialogViewModelFactory.CreateFromStringUrl(url, Backend.Translation.I18n.Get("RedirectDialogTitle")));
                }));
                return;
            }
            Common.UIUtils.OpenUrl(url);
        }
    }
}
