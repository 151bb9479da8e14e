/*
 * Turns multiplayer connection state changes into user-facing notifications. Any state other than
 * Disconnected shows a warning toast with the state name. A disconnect for invalid training time
 * shows a help prompt. Other disconnect reasons map to a translated message, or fall back to the
 * raw state and reason. ShouldLogStateChange and ShouldShowToastNotification let callers filter
 * events first: both ignore everything but disconnects, and the toast filter also drops the
 * ClientSentDisconnectPackage reason.
 */
using MPCommon.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Sys;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.UIToolkit.Common.Dialogs;
using Sydenor.UI.UIToolkit.Toasts;
using PeldaRia.UI;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Utils
{
    public static class UIMpClientStateHelper
    {
        public static void ShowMpClientStateMessage(ConnectionStateChangeEventArgs state)
        {
            if (state.ConnectionState != ConnectionStateType.Disconnected)
            {
                new Toast(state.ConnectionState.ToString(), ToastStyle.Warning).Show();
                return;
            }

            // This reason is handled before the switch because it needs an interactive help prompt
            // rather than a plain toast.
            if (state.DisconnectedReason == DisconnectedReasonType.RefuseReasonInvalidTrainingTime)
            {
                ShowTimeDesyncWarning();
                return;
            }
            
            var text = state.DisconnectedReason switch
            {
                DisconnectedReasonType.RefuseReasonAlreadyConnected => I18n.Get("MultiplayerDisconnectionServerRefusedRiderAlreadyConnected"),
                DisconnectedReasonType.RefuseReasonOldClient => I18n.Get("MultiplayerDisconnectionServerRefusedOldClient"),
                DisconnectedReasonType.RefuseReasonBanned => I18n.Get("MultiplayerDisconnectionBanned"),
                DisconnectedReasonType.NetworkError => I18n.Get("MultiplayerDisconnectionByNetwork"),
                _ => state.ConnectionState + " - " + state.DisconnectedReason
            };
            new Toast(text, ToastStyle.Warning).Show();
        }

        /// <summary>
        /// The help link opens from a toast button when an external browser is allowed; otherwise
        /// it is shown as a QR code to scan elsewhere.
        /// </summary>
        private static void ShowTimeDesyncWarning()
        {
            var warnText = I18n.Get("MultiplayerDisconnectionServerRefusedInvalidClientTime");
            var url = "https://bit.ly/KB-time-sync";
            if (AppConfig.CanUseExternalBrowser)
            {
                var action = new RemoteAppAction(url);
                var toast = new Toast(warnText, ToastStyle.Error);
                toast.AddButton(new SimpleUitkDialog.ButtonDefinition(SimpleUitkDialog.ButtonStyle.Highlight, I18n.General.Get("help", true), () =>
                {
                    // The remote action runs asynchronously, so the button callback returns
                    // without waiting for it.
                    action.Process().AsyncCall();
                }));
                toast.Show();
            }
            else
            {
                var model = QRDialogViewModelFactory.CreateFromStringUrl(url, warnText);
                // The QR dialog must match the UI system of the top screen: the UI Toolkit version
                // when that screen is UI Toolkit, otherwise the older UIRect dialog.
                if (Screens.IsTopScreenUitk)
                {
                    Screens.ShowUitkDialog(UIToolkit.Common.Dialogs.QRDialog.Create(model));
                    return;
                }
                
                var dialog = UIRect.Create<Common.Dialog.QR.QRDialog>(null);
                // The model is applied through the dispatch callback rather than before dispatch,
                // so the data is set as part of showing the dialog.
                UIController.Instance.AppCommandDispatcher.Dispatch(new Common.Dialog.Command.ShowDialogCommand(dialog, () => dialog.SetData(model)));
            }
        }

        public static bool ShouldLogStateChange(this ConnectionStateChangeEventArgs state)
        {
            return state.ConnectionState == ConnectionStateType.Disconnected;
        }

        public static bool ShouldShowToastNotification(this ConnectionStateChangeEventArgs state)
        {
            return state.ConnectionState == ConnectionStateType.Disconnected &&
                   state.DisconnectedReason != DisconnectedReasonType.ClientSentDisconnectPackage;
        }
    }
}
