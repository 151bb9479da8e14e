/*
 * Warm-up dialog shown before a time trial, placed at the top with a transparent overlay. The
 * constructor clones the dialog asset and wires start and leave so that each closes the dialog and
 * then calls its callback. The devices, settings, customization and gear-shift buttons act without
 * closing the dialog. A scheduled Update runs once a second and refreshes the participant count,
 * the formatted warm-up time and the visibility of the shift buttons.
 */
using System.Linq;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Route;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Device.Cycling;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Dialogs {
  public class TimeTrialWarmUpDialog : UitkDialog, IDialogWithShifting {

    /// <summary>
    /// Set from outside through IDialogWithShifting. Update copies it onto the shift buttons'
    /// display, so a change shows up on the next one-second tick.
    /// </summary>
    public bool ShiftingButtonsEnabled { get; set; }

    private readonly Label ridersCountLabel;
    private readonly Label warmupTimeLabel;
    private readonly VisualElement shiftingButtonsContainer;
    private readonly System.Action leaveAction;
    private readonly RouteTraining routeTraining;
    private readonly WarmupTraining warmupTraining;

    public override VisualElement Root { get; }

    public TimeTrialWarmUpDialog(RouteTraining training, WarmupTraining warmup, System.Action start, System.Action leave, System.Action openSettings, RouteTrainingScreen trainingScreen, System.Action shiftGearPlus = null, System.Action shiftGearMinus = null) : base() {
      Style = new PlacementStyle { OverlayColor = Color.clear, Alignment = Justify.FlexStart };

      var root = UitkScreensManager.Instance.GetDialogAsset<TimeTrialWarmUpDialog>().CloneTree();
      Root = root;

      var title = root.AssertQ<Label>("TitleLabel");
      ridersCountLabel = root.AssertQ<Label>("RidersCountLabel");
      warmupTimeLabel = root.AssertQ("WarmUpBox").AssertQ<Label>("Value");

      var startButton = root.AssertQ<Button>("StartButton");
      var leaveButton = root.AssertQ<Button>("LeaveButton");
      var devicesButton = root.AssertQ<Button>("DevicesButton");
      var settingsButton = root.AssertQ<Button>("SettingsButton");
      var customizationButton = root.AssertQ<Button>("CustomizationButton");

      shiftingButtonsContainer = root.AssertQ<VisualElement>("ShiftingButtons");
      var shiftMinusButton = shiftingButtonsContainer.AssertQ<Button>("ShiftMinus");
      var shiftPlusButton = shiftingButtonsContainer.AssertQ<Button>("ShiftPlus");

      // The gear callbacks are optional; when they are null, the shift buttons do nothing.
      shiftMinusButton.Clicked(() => {
        shiftGearMinus?.Invoke();
      });

      shiftPlusButton.Clicked(() => {
        shiftGearPlus?.Invoke();
      });

      startButton.Clicked(() => CloseAnd(start));
      leaveButton.Clicked(() => CloseAnd(leave));

      // Pushes the paired-devices screen on top while this dialog stays open.
      devicesButton.Clicked(() => Screens.Push(CyclingPairedDevicesScreenBase.CreateScreen(true)));
      settingsButton.Clicked(openSettings);

      customizationButton.Clicked(() => RouteTrainingScreen.OpenCustomizeScreen(RideScreenVariant.Route, trainingScreen));

      leaveAction = leave;
      this.warmupTraining = warmup;
      this.routeTraining = training;
      title.text = training.TrainingDisplayName();
      // Update is only scheduled here, not called, so the labels keep their asset text until the
      // first tick.
      root.schedule.Execute(Update).Every(1000);
    }

    public void Update() {
      // Skips the refresh while either training object is missing.
      if (routeTraining == null || warmupTraining == null) {
        return;
      }

      // Counts only NetRider entries and adds one; for example, three network riders are shown as
      // 4.
      var participantsCount = routeTraining.AllRiders.OfType<Backend.Training.Riders.NetRider>().Count() + 1;
      ridersCountLabel.text = participantsCount.ToString();
      warmupTimeLabel.text = TimeFormatter.Format(warmupTraining.Time, TimeFormat.Style1);
      shiftingButtonsContainer.SetDisplay(ShiftingButtonsEnabled);
    }

    private void CloseAnd(System.Action action) {
      Close();
      action?.Invoke();
    }

    /// <summary>
    /// Escape behaves like the leave button.
    /// </summary>
    public override void OnEscape() {
      CloseAnd(leaveAction);
    }
  }
}
