/*
 * Announces a new FTP value, showing the new value in watts next to the old one, with a title, a
 * subtitle and up to two optional buttons. The dialog is published to the app state with data
 * built by DialogDataFactory. A companion app can then press Primary or Secondary through
 * dialog-action messages. Both on-screen clicks and remote actions go through PrimaryAction and
 * SecondaryAction. These clear the app-state entry, close the dialog and then run the configured
 * button action. The primary button can count down and press itself.
 */
using System;
using Caliburn.Micro;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.AppState.Models.Dialog;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Dialogs
{
    public class NewFtpDialog : UitkSignalDialog, IHandle<CompAppActionMessage<CompAppDialogActionData>>
    {
        public override VisualElement Root { get; }

        public Action PrimaryAction { get; }

        public Action SecondaryAction { get; }

        public NewFtpDialog(
            double newFtp,
            double oldFtp,
            bool isAutoEstimationMode,
            bool testFtp,
            string title,
            string subtitle,
            NewFtpDialogButtonSetting primaryBtnSetting = null,
            NewFtpDialogButtonSetting secondaryBtnSetting = null)
        {
            var newFtpDialog = UitkScreensManager.Instance.GetDialogAsset<NewFtpDialog>().CloneTree();
            Root = newFtpDialog;

            // Each action wraps its setting, so invoking it always closes the dialog, even when
            // that button has no setting. In that case no further action follows. A remote Primary
            // with no primary setting still closes the dialog.
            PrimaryAction = () => CloseAnd(primaryBtnSetting?.Action);
            SecondaryAction = () => CloseAnd(secondaryBtnSetting?.Action);

            appStateProvider.SetTrainingSessionDialog(AppTrainingSessionDialogType.NewFtpDialog,
                DialogDataFactory.CreateNewFtpDialogData(newFtp, oldFtp, isAutoEstimationMode, testFtp));

            var primaryBtn = newFtpDialog.AssertQ<Button>("PrimaryButton");
            if (primaryBtnSetting != null)
            {
                primaryBtn.Clicked(PrimaryAction);
                // The primary text goes into a nested "ButtonText" label, while the secondary
                // button's own text is set directly. Both are upper-cased, so a null Text would
                // throw here.
                primaryBtn.AssertQ<Label>("ButtonText").text = primaryBtnSetting.Text.ToUpper();
                if (!string.IsNullOrEmpty(primaryBtnSetting.ClassName))
                {
                    primaryBtn.AddToClassList(primaryBtnSetting.ClassName);
                }
                TimeoutElement primaryBtnTimeout = primaryBtn.AssertQ<TimeoutElement>("TimeoutElement");
                // Timeout is in seconds. For example, 10 shows the countdown element and runs
                // PrimaryAction after 10 seconds. Zero or a negative value pauses the element and
                // hides it.
                if (primaryBtnSetting.Timeout > 0)
                {
                    primaryBtnTimeout.SetDisplay(true);
                    primaryBtnTimeout.Set(TimeSpan.FromSeconds(primaryBtnSetting.Timeout), PrimaryAction);
                }
                else
                {
                    primaryBtnTimeout.Pause();
                    primaryBtnTimeout.SetDisplay(false);
                }
            }
            else
            {
                primaryBtn.SetDisplay(false);
            }

            var secondaryBtn = newFtpDialog.AssertQ<Button>("SecondaryButton");
            if (secondaryBtnSetting != null)
            {
                secondaryBtn.Clicked(SecondaryAction);
                secondaryBtn.text = secondaryBtnSetting.Text.ToUpper();
                if (!string.IsNullOrEmpty(secondaryBtnSetting.ClassName))
                {
                    secondaryBtn.AddToClassList(secondaryBtnSetting.ClassName);
                }
            }
            else
            {
                secondaryBtn.SetDisplay(false);
            }

            // Casting to int truncates: 249.8 shows as "249 W".
            newFtpDialog.AssertQ<Label>("Ftp").text = $"{(int)newFtp} W";
            newFtpDialog.AssertQ<Label>("OldFtp").text = ((int)oldFtp).ToString();

            newFtpDialog.AssertQ<Label>("Title").text = title.ToUpper();
            newFtpDialog.AssertQ<Label>("Subtitle").text = subtitle;
            // Equal values fall into "lower-ftp", because only a strictly greater new FTP gets
            // "higher-ftp".
            newFtpDialog.AssertQ("FtpChange").AddToClassList(newFtp > oldFtp ? "higher-ftp" : "lower-ftp");
        }

        /// <summary>
        /// Escape closes the dialog and runs neither button action.
        /// </summary>
        public override void OnEscape() => CloseAnd(null);

        protected override void CloseAnd(Action action = null)
        {
            appStateProvider?.CloseTrainingSessionDialog(AppTrainingSessionDialogType.NewFtpDialog);
            base.CloseAnd(action);
        }

        void IHandle<CompAppActionMessage<CompAppDialogActionData>>.Handle(CompAppActionMessage<CompAppDialogActionData> message)
        {
            // Drops null messages, non-dialog actions and actions aimed at other dialog types.
            // Within the switch, other action values do nothing.
            if (message == null || message.Action != CompAppIncomingActionType.DialogAction || message.Data?.Type != AppTrainingSessionDialogType.NewFtpDialog)
            {
                return;
            }

            switch (message.Data.Action)
            {
                case CompAppDialogActionType.Primary:
                    PrimaryAction?.Invoke();
                    break;

                case CompAppDialogActionType.Secondary:
                    SecondaryAction?.Invoke();
                    break;
            }
        }

        /// <summary>
        /// Describes one button. Text defaults to empty, ClassName is optional, and Timeout is the
        /// auto-press delay in seconds.
        /// </summary>
        public class NewFtpDialogButtonSetting
        {
            public string Text { get; set; } = string.Empty;
            public string ClassName { get; set; }
            public Action Action { get; set; }
            public int Timeout { get; set; }
        }
    }
}
