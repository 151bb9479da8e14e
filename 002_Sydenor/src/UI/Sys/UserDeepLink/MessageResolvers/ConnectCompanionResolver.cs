/*
 * Handles the connect-companion deep link by opening the companion download page in the browser,
 * or on tvOS builds by showing a QR dialog built for the companion app.
 */
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Dialog.QR;
using PeldaRia.UI;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ConnectCompanionResolver : DeepLinkMessageResolverBase<ConnectCompanionDeepLinkMessage>
    {
        protected override void Resolve(ConnectCompanionDeepLinkMessage message)
        {
            
            // Off tvOS (including the editor running as tvOS), the link opens directly and the QR
            // dialog is never created.
            if (!AppConfig.TvOsOrEditorTvOs)
            {
                UIUtils.OpenUrl("https://companion-app.example/download");
                return;
            }
            
            var qrDialog = UIRect.Create<QRDialog>();
            qrDialog.SetData(QRDialogViewModelFactory.CreateCompanionApp());
            qrDialog.ShowDialog();
        }
    }
}
