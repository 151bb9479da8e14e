/*
 * Supplies the global challenge screen's button actions: registering for the challenge through the
 * registration manager resolved in Awake, and opening the more-info link. When the app may not
 * open an external browser, the link is shown in a QR dialog instead. That dialog's content is
 * filled in by the callback passed with the show command.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend.Settings;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.GlobalChallenge.Content.ControlComponents
{
    public class GlobalChallengeButtonsControlComponent : MonoBehaviourWithLog
    {
        private IGlobalChallengeRegistrationManager globalChallengeRegistrationManager;

        public void Awake()
        {
            globalChallengeRegistrationManager = IoC.Get<IGlobalChallengeRegistrationManager>();
        }
        
        public async Task RegisterToChallengeAsync()
        {
            // Exceptions from registration are not caught here and reach the awaiting caller.
            await globalChallengeRegistrationManager.RegisterForChallengeAsync();
        }

        public void OpenMoreInfoUrl(string url)
        {
            if(!AppConfig.CanUseExternalBrowser)
            {
                var dialog = UIRect.Create<QRDialog>();

                UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(
                    dialog,
                    () => dialog.SetData(QRDialogViewModelFactory.CreateGlobalChallengeMoreInfo(url))
                ));
            }
            else
            {
                UIUtils.OpenUrl(url);
            }
        }
    }
}
