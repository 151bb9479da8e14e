/*
 * Opens the friends management page, either in an external browser or, when the app cannot use
 * one, through a QR dialog. The URL provider is resolved in Awake, so OpenManageFriendsAsync needs
 * Awake to have run first.
 */
using System.Threading.Tasks;
using PeldaRia.UI.Util;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;
using IoC = Caliburn.Micro.IoC;

namespace Sydenor.UI.Friend.Content
{
    public class ManageFriendsButtonController : ViewController
    {
        private SydenorUrlProvider sydenorUrlProvider;
        
        protected override void Awake()
        {
            base.Awake();
            
            this.sydenorUrlProvider = IoC.Get<SydenorUrlProvider>();
        }
        
        public async Task OpenManageFriendsAsync()
        {
            if (!AppConfig.CanUseExternalBrowser)
            {
                QRDialog dialog = UIRect.Create<QRDialog>();
                UIController.Instance.AppCommandDispatcher.Dispatch
                (
                    new ShowDialogCommand(dialog, () => 
                    {
                        // The dialog's data is filled in the callback passed along with the show
                        // command.
                        dialog.SetData(QRDialogViewModelFactory.CreateFriends(this.sydenorUrlProvider));
                    })
                );
                return;
            }
            
            try
            {
                var url = await this.sydenorUrlProvider.GetAuthUrl(RidersPortalAuthUrl.Friends);
                // Unity's overloaded equality makes this true when the component was destroyed
                // during the await.
                if (this == null)
                {
                    return;
                }

                UIUtils.OpenUrl(url);
            }
            catch
            {
                // Any failure while fetching the authenticated URL falls back to the public
                // friends page.
                UIUtils.OpenUrl(this.sydenorUrlProvider.GetPublicUrl(RidersPortalAuthUrl.Friends.ToPublic()));
            }
        }
    }
}
