/*
 * Handles the more-info action on the spotlight detail screen. Set must be called with the detail
 * data before MoreInfoClicked. The click builds the public spotlight URL from the slug. It then
 * opens that URL in an external browser, or, when the app config disallows this, shows a QR dialog
 * with the URL and the spotlight title.
 */
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Spotlight.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

#nullable enable

namespace Sydenor.UI.Spotlight
{
    public class SpotlightDetailActionButtonsController : ViewController
    {
        private SydenorUrlProvider? urlProvider;
        private SpotlightDetailViewModel data = null!;

        protected override void Awake()
        {
            base.Awake();
            urlProvider = IoC.Get<SydenorUrlProvider>();
        }

        public void Set(SpotlightDetailViewModel data)
        {
            this.data = data;
        }

        public void MoreInfoClicked()
        {
            // Without a slug there is no URL to build, so the click only logs a warning.
            if (string.IsNullOrEmpty(data.Slug))
            {
                log.Warn("Spotlight detail url can't be created. Slug is null!");

                return;
            }
            var url = urlProvider!.GetPublicUrl(Sydenor.Backend.Http.UrlProvider.SydenorCom.SydenorComPublicUrl.SpotlightDetail, data.Slug);
            if (AppConfig.CanUseExternalBrowser)
            {
                UIUtils.OpenUrl(url);
            }
            else
            {
                // The dialog is created without a parent and handed to the dispatcher; its data is
                // set in the callback given to ShowDialogCommand.
                var dialog = UIRect.Create<QRDialog>(null);
                UIController.Instance.AppCommandDispatcher.Dispatch(
                    new ShowDialogCommand(dialog, () =>
                    {
                        dialog.SetData(QRDialogViewModelFactory.CreateFromStringUrl(url.ToString(), data.Title));
                    }));
            }
        }
    }
}
