/*
 * Handles the connect-apps deep link by sending the user to the riders portal's connected-apps
 * page. Without an external browser it shows a QR dialog instead; otherwise it opens an
 * authenticated URL and falls back to the public one.
 */
using System;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Dialog.QR;
using PeldaRia.UI;

namespace Sydenor.UI.Sys.UserDeepLink.MessageResolvers
{
    public class ConnectStravaResolver : DeepLinkMessageResolverBase<ConnectStravaDeepLinkMessage>
    {
        private readonly SydenorUrlProvider urlProvider;

        public ConnectStravaResolver(SydenorUrlProvider urlProvider)
        {
            this.urlProvider = urlProvider ?? throw new ArgumentNullException(nameof(urlProvider));
        }

        /// <summary>
        /// Being async void, this returns to the caller at the first await, and the browser opens
        /// later.
        /// </summary>
        protected override async void Resolve(ConnectStravaDeepLinkMessage message)
        {
            if (!AppConfig.CanUseExternalBrowser)
            {
                // On platforms without an external browser no URL is fetched; the QR dialog gets
                // the provider to build its own content.
                var qrDialog = UIRect.Create<QRDialog>();
                qrDialog.SetData(QRDialogViewModelFactory.CreateConnectedApps(urlProvider));
                qrDialog.ShowDialog();
                return;
            }
            
            try
            {
                // Any exception while fetching the authenticated URL is caught below, so the user
                // still lands on the page, just without being signed in.
                var url = await urlProvider.GetAuthUrl(RidersPortalAuthUrl.ConnectedApps);
                UIUtils.OpenUrl(url);
            }
            catch
            {
                // The fallback converts the same connected-apps target with ToPublic and resolves
                // it through the provider's public URL method.
                var url = RidersPortalAuthUrl.ConnectedApps;
                var publicUrl = urlProvider.GetPublicUrl(url.ToPublic());
                UIUtils.OpenUrl(publicUrl);
            }
        }
    }
}
