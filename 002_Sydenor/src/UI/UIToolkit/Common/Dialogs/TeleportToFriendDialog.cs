/*
 * Teleport-to-friend variant of the start-over dialog that relabels the base dialog and can also
 * be answered remotely. Because it implements IHandle, the base constructor subscribes it to the
 * event aggregator. Handle then maps incoming dialog actions for this dialog type onto the same
 * resume and start-over paths the buttons use.
 */
using Caliburn.Micro;
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.Backend.Translation;
using System;

namespace Sydenor.UI.UIToolkit.Common.Dialogs {
  public class TeleportToFriendDialog : StartOverOrTeleportDialog, IHandle<CompAppActionMessage<CompAppDialogActionData>> {
    public TeleportToFriendDialog(ITraining training, PedalingChecker pedalingChecker, Action startOverAction, Action teleportAction) : base(training, pedalingChecker, startOverAction, teleportAction) {
      titleLabel.text = I18n.Get("TeleportToFriendDialogTitle");
      descriptionLabel.text = I18n.Get("TeleportToFriendDialogDescription");
      continueButton.text = I18n.Get("TeleportToFriendDialogJumpToFriend").ToUpper();

      // Runs after the base constructor, so this type replaces the ResumeOrRestartJustRide state
      // that the base set.
      appStateProvider?.SetTrainingSessionDialog(AppTrainingSessionDialogType.TeleportToFriend, null);
    }

    protected override void CloseAnd(Action action) {
      // The remote dialog state is closed before the base unsubscribes, closes the dialog and runs
      // the action.
      appStateProvider?.CloseTrainingSessionDialog(AppTrainingSessionDialogType.TeleportToFriend);
      base.CloseAnd(action);
    }

    void IHandle<CompAppActionMessage<CompAppDialogActionData>>.Handle(CompAppActionMessage<CompAppDialogActionData> message) {
      // Messages of another action type, messages without data, and messages for another dialog
      // type are ignored. Of the dialog actions, only Resume and Restart do anything.
      if (message.Action != CompAppIncomingActionType.DialogAction || message.Data == null) {
        return;
      }

      if (message.Data.Type != AppTrainingSessionDialogType.TeleportToFriend) {
        return;
      }

      if (message.Data.Action == CompAppDialogActionType.Resume) {
        ResumeAction();
      }

      if (message.Data.Action == CompAppDialogActionType.Restart) {
        StartOverAction();
      }
    }
  }
}
