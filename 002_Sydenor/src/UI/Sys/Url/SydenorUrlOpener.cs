/*
 * Opens an action URL. When the external browser may not be used, it shows the URL in a QR dialog.
 * Otherwise it adds auth to the URL through SydenorUrlProvider and opens the result. If that
 * fails, it opens the unchanged URL.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using NLog;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Sys.Url;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using PeldaRia.Logging;
using PeldaRia.UI;

namespace Sydenor.UI.Sys.Url {
    [UsedImplicitly]
    public class SydenorUrlOpener : IUrlOpener {
        private readonly SydenorUrlProvider urlProvider;

        public SydenorUrlOpener(SydenorUrlProvider urlProvider) {
            this.urlProvider = urlProvider;
        }

        public async Task OpenUrlAsync(string actionUrl) {
            if (!AppConfig.CanUseExternalBrowser) {
                var dialog = UIRect.Create<QRDialog>();
                // The dialog gets its QR data in the callback passed to ShowDialogCommand.
                UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog, () =>
                    dialog.SetData(QRDialogViewModelFactory.CreateFromStringUrl(actionUrl, null))));
                return;
            }

            try {
                // A malformed string makes new Uri throw, which the catch below handles, so the
                // raw string is still passed to OpenUrl.
                var url = await urlProvider.EnrichUrlWithAuth(new Uri(actionUrl));
                UIUtils.OpenUrl(url);
            }
            catch (Exception e) {
                Log.Warn(e, "Failed to enrich URL with auth [Message: {Message}]", e.Message);
                // Any exception from enriching falls back to the URL exactly as given.
                UIUtils.OpenUrl(actionUrl);
            }
        }

        private static readonly ILogger Log = SydenorLogger.GetLogger();
    }
}
