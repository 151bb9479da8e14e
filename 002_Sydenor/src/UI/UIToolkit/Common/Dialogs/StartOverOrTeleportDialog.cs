/*
 * Base dialog that offers a start-over choice and a continue choice during a ride, and chooses
 * start over by itself after a 10-second countdown. The constructor clones the shared dialog asset
 * and wires both buttons through StartOverAction and ResumeAction. It then starts a 500 ms poll
 * that either fires the countdown's timeout at once or pauses and resumes the countdown according
 * to the pedaling checker. Subclasses set the label and button text through the protected fields.
 */
using Sydenor.Backend.Network.SignalR.AppState.Models;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders.Checkers;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using System;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Dialogs {
  public abstract class StartOverOrTeleportDialog : UitkSignalDialog {

    private readonly TimeSpan timeoutDuration = TimeSpan.FromSeconds(10);

    private readonly TimeoutElement timeoutElement;
    private readonly Action startOverAction;
    private readonly Action continueAction;

    private PedalingChecker pedalingChecker;

    public override VisualElement Root { get; }

    protected readonly Label titleLabel;
    protected readonly Label descriptionLabel;
    protected readonly Button startOverButton;
    protected readonly Button continueButton;

    protected StartOverOrTeleportDialog(ITraining training, PedalingChecker pedalingChecker, Action startOverAction, Action teleportAction) : base() {
      var root = UitkScreensManager.Instance.GetDialogAsset<StartOverOrTeleportDialog>().CloneTree();
      Root = root;

      titleLabel = root.AssertQ<Label>("TitleLabel");
      descriptionLabel = root.AssertQ<Label>("SubtitleLabel");
      startOverButton = root.AssertQ<Button>("StartOverButton");
      continueButton = root.AssertQ<Button>("ContinueButton");

      timeoutElement = root.AssertQ<TimeoutElement>("TimeoutElement");

      // Both stored actions wrap the caller's callback in CloseAnd, so the dialog is closed and
      // unsubscribed before that callback runs.
      this.continueAction = () => CloseAnd(teleportAction);
      this.startOverAction = () => CloseAnd(startOverAction);
      this.pedalingChecker = pedalingChecker;

      startOverButton.Clicked(() => CloseAnd(StartOverAction));
      continueButton.Clicked(() => CloseAnd(ResumeAction));

      appStateProvider?.SetTrainingSessionDialog(AppTrainingSessionDialogType.ResumeOrRestartJustRide, null);

      timeoutElement.Set(timeoutDuration, () => CloseAnd(StartOverTimeOuted), null);
      // On each tick, a training time above 30 fires the timeout immediately. With a null
      // training, the lifted comparison null > 30 is false, so the pedaling branch runs instead.
      root.schedule.Execute(() => {
        var someTimePassed = training?.GetTrainingTime() > 30;
        if (someTimePassed) {
          timeoutElement.TimeoutAction?.Invoke();
        } else {
          this.pedalingChecker?.CheckActivity();
          // A missing checker counts as not pedaling, which pauses the countdown.
          CheckPedallingChange(this.pedalingChecker?.IsActive ?? false);
        }
      }).Every(500);
    }

    protected override void CloseAnd(Action action) {
      base.CloseAnd(action);
      // Cleared after the base close, so later poll ticks see no checker and keep the countdown
      // paused.
      pedalingChecker = null;
    }

    public override void OnEscape() {
      CloseAnd(StartOverAction);
    }

    protected void StartOverAction() {
      startOverAction?.Invoke();
    }

    private void StartOverTimeOuted() {
      startOverAction?.Invoke();
    }

    protected void ResumeAction() {
      continueAction?.Invoke();
    }

    private void CheckPedallingChange(bool isPedalling) {
      if (isPedalling) {
        timeoutElement.Resume();
      } else {
        timeoutElement.Pause();
      }
    }
  }
}
