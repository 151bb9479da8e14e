/*
 * Hosts the terms of use dialog on a transparent overlay screen and owns the controller that
 * reacts to it. ShowTosDialog builds a fresh dialog each time, wires its three callbacks to the
 * controller's methods and marks it expired when asked. HideTosDialog hides and forgets the
 * dialog, so a later show starts over.
 */
#nullable enable

using Sydenor.Backend.Settings;
using Sydenor.Backend.Tos;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Common.Navigation;
using Sydenor.UI.Common.Screens;
using Sydenor.UI.Common.ScreenSystem;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Dialog.TermsOfUse
{
    public class TermsOfUseScreen : 
        OverlayScreenWithNavigation,
        IScaling<DashboardScaling>
    {
        TermsOfUseScreenController? controller;

        TermsOfUseDialog? tosDialog;

        protected override void Awake()
        {
            base.Awake();

            controller = AddComponent<TermsOfUseScreenController>();
        }

        public void ShowTosDialog(bool isExpired)
        {
            tosDialog = UIRect.Create<TermsOfUseDialog>();

            tosDialog.AcceptAction = controller!.AcceptAction;
            tosDialog.DeclineAction = controller!.DeclineAction;
            tosDialog.VisitLinkAction = controller!.VisitLinkAction;

            if (isExpired)
            {
                tosDialog.SetAsExpired();
            }

            ShowDialog(tosDialog);
        }

        public void HideTosDialog()
        {
            // Requires a dialog shown by ShowTosDialog; a second call with no show in between hits
            // null.
            tosDialog!.HideDialog();
            tosDialog = null;
        }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Color.clear;
            // Clicking does not close the screen; the controller closes it on accept or on a
            // decline of terms that have not expired.
            CloseOnClick = false;
        }

        protected override void InnerNavigation(UINavigation navigation)
        {
            
        }
    }
}
