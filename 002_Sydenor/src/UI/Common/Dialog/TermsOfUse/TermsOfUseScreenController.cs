/*
 * Drives the terms of use flow for the TermsOfUseScreen on the same object. Shortly after Start it
 * asks that screen to show the dialog, then handles accept, decline and the link. Accept records
 * consent and closes the screen, and decline either logs out or closes. The link either opens a
 * page or, when TvOsOrEditorTvOs is set, swaps the dialog for a QR dialog.
 */
#nullable enable

using System.Collections;
using Caliburn.Micro;
using NLog;
using PeldaRia;
using Sydenor.UI.Common.Screens;
using Sydenor.Backend.Tos;
using Sydenor.UI.Common.Command;
using Sydenor.UI.Common.Dialog.QR;
using UnityEngine;
using Sydenor.Backend.Settings;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;
using Sydenor.UI.Common.Dialog.Command;
using PeldaRia.UI.Dialogs;

namespace Sydenor.UI.Common.Dialog.TermsOfUse
{
    public class TermsOfUseScreenController : AppScreenController
    {
        TosManager? tosManager;
        TermsOfUseScreen? screen;

        protected override void Awake()
        {
            base.Awake();

            tosManager = IoC.Get<TosManager>();
            screen = GetComponent<TermsOfUseScreen>();
        }

        protected override void Start()
        {
            base.Start();
            StartCoroutine(DelayedDialogShow());
        }

        IEnumerator DelayedDialogShow()
        {
            // The dialog appears 0.3 seconds after Start, using the expired state read at that
            // moment.
            yield return new WaitForSeconds(0.3f);

            screen!.ShowTosDialog(tosManager!.IsExpired());
        }

        public void AcceptAction()
        {
            // Giving consent is started through AsyncCall, and the screen closes without waiting
            // for it to finish.
            tosManager!.GiveConsent().AsyncCall();
            screen!.Close();
        }

        public void DeclineAction()
        {
            if (tosManager!.IsExpired()) //when the user has accepted the old tos and they are no longer valid, the user should be logged out.
            {
                UIController.Instance.AppCommandDispatcher.Dispatch(new LogoutCommand());
            }
            else
            {
                screen!.Close();
            }
        }


        public void VisitLinkAction()
        {
            if (AppConfig.TvOsOrEditorTvOs)
            {
                var dialog = UIRect.Create<QRDialog>();

                // The terms dialog is hidden while the QR dialog is up. Cancelling hides the QR
                // dialog and builds a new terms dialog, reading the expired state again.
                screen!.HideTosDialog();

                dialog.CancelAction = () =>
                {
                    DialogExtension.HideDialog(dialog);
                    screen.ShowTosDialog(tosManager!.IsExpired());
                };

                UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog, () =>
                {
                    dialog.SetData(QRDialogViewModelFactory.CreateTermsOfUse());
                }));
            }
            else
            {
                UIUtils.OpenUrl("https://terms.example/tou");
            }
        }
    }
}
