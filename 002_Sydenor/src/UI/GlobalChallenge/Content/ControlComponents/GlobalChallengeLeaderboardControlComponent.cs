/*
 * Drives the global challenge leaderboard: toggling the friends-only filter and opening the riders
 * portal leaderboard. The filter change is published as a container-update message scoped to the
 * leaderboard component, with the flag carried in the screen address. Opening the portal either
 * shows a QR dialog or opens a browser. The browser path tries an authenticated URL first and
 * falls back to the public one.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.ContentProvider.Messages;
using Sydenor.Backend.GlobalChallenge.Content;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using PeldaRia.UI;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.GlobalChallenge.Content.ControlComponents
{
    public class GlobalChallengeLeaderboardControlComponent : ViewController
    {
        private SydenorUrlProvider sydenorUrlProvider;

        protected override void Awake()
        {
            base.Awake();
            sydenorUrlProvider = IoC.Get<SydenorUrlProvider>();
        }
        
        public void ToggleFriendsOnly(bool isOn)
        {
            // Nothing is published when messenger is null.
            messenger?.PublishOnBackgroundThread(new ContainerUpdatedMessage(
                new GlobalChalleneDetailScreenAddress(isOn)
                    .WithComponent("GlobalChallengeLeaderboard")
            ));
        }
        
        public async Task ExploreMoreRidersAsync()
        {
            if(!AppConfig.CanUseExternalBrowser)
            {
                var dialog = UIRect.Create<QRDialog>();

                UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(
                    dialog,
                    () => dialog.SetData(QRDialogViewModelFactory.CreateGlobalChallengeExploreMore(sydenorUrlProvider))
                ));
            }
            else
            {
                try
                {
                    var url = await sydenorUrlProvider.GetAuthUrl(RidersPortalAuthUrl.GlobalChallengeLeaderboard);
                    
                    // Unity reports a destroyed object as equal to null, so this skips opening the
                    // page if the component was destroyed during the await.
                    if(this == null) return;
                    
                    UIUtils.OpenUrl(url);
                }
                catch
                {
                    // Any exception in the try block, including one from OpenUrl, leads here and
                    // opens the public leaderboard URL instead.
                    UIUtils.OpenUrl(sydenorUrlProvider.GetPublicUrl(RidersPortalAuthUrl.GlobalChallengeLeaderboard.ToPublic()));
                }
            }
        }
    }
}
