/*
 * Shows a transparent overlay before a route race or group ride starts, with the title, rider
 * count, elapsed warm-up time and a countdown. It also has buttons for leaving, paired devices,
 * settings, customization and gear shifts. The constructor clones the dialog asset and wires each
 * button to a callback or a screen push. It picks the countdown header by whether the training is
 * a RaceTraining and schedules Update every second. Update reads both trainings and the
 * seconds-to-start function. Leave and escape both close the dialog before running the leave
 * callback.
 */
using System;
using System.Linq;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Customization;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.ScreenSystem;
using static Sydenor.UI.Common.ScreenSystem.Screens;
using Sydenor.UI.Device.Cycling;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UIElements;
using Button = UnityEngine.UIElements.Button;

namespace Sydenor.UI.UIToolkit.Common.Dialogs
{
    public sealed class RaceWarmUpDialog : UitkDialog, IDialogWithShifting
    {
        private readonly Label ridersCountLabel;
        private readonly Label warmupTimeLabel;
        private readonly Label countDownTimeLabel;
        private readonly VisualElement shiftingButtonsContainer;

        private readonly Action leaveAction;

        private readonly Func<double> getSecondsToStart;

        private readonly RouteTraining routeTraining;
        private readonly WarmupTraining warmupTraining;

        public bool ShiftingButtonsEnabled { get; set; }

        public override VisualElement Root { get; }

        public RaceWarmUpDialog(RouteTraining training, WarmupTraining warmup, Action leave,
            Func<double> secondsToStartFunc, Action openSettings, RouteTrainingScreen trainingScreen,
            Action shiftGearPlus = null, Action shiftGearMinus = null)
        {
            // The style is assigned once here, giving a clear overlay aligned to the start.
            Style = new PlacementStyle { OverlayColor = Color.clear, Alignment = Justify.FlexStart };

            var asset = UitkScreensManager.Instance.GetDialogAsset<RaceWarmUpDialog>();
            Root = asset.CloneTree();

            var titleLabel = Root.AssertQ<Label>("TitleLabel");
            ridersCountLabel = Root.AssertQ<Label>("RidersCountLabel");
            warmupTimeLabel = Root.AssertQ("WarmUpBox").AssertQ<Label>("Value");
            countDownTimeLabel = Root.AssertQ("CountDownBox").AssertQ<Label>("Value");
            var leaveButton = Root.AssertQ<Button>("LeaveButton");
            var deviceButton = Root.AssertQ<Button>("DevicesButton");
            var settingsButton = Root.AssertQ<Button>("SettingsButton");
            var customizationButton = Root.AssertQ<Button>("CustomizationButton");
            shiftingButtonsContainer = Root.AssertQ("ShiftingButtons");
            var shiftMinus = shiftingButtonsContainer.AssertQ<Button>("ShiftMinus");
            var shiftPlus = shiftingButtonsContainer.AssertQ<Button>("ShiftPlus");
            shiftMinus.Clicked(() => shiftGearMinus?.Invoke());
            shiftPlus.Clicked(() => shiftGearPlus?.Invoke());

            // A RaceTraining gets the race text and every other training gets the group-ride text,
            // both upper-cased.
            Root.AssertQ("CountDownBox").AssertQ<Label>("Header").text =
                training is RaceTraining ? I18n.Get("TrainingWarmupDialogRaceStartsIn").ToUpper() : I18n.Get("TrainingWarmupDialogGroupRideStartsIn").ToUpper();
            // The warm-up label shows zero until the first Update writes the training's time.
            warmupTimeLabel.text = TimeFormatter.Format(0, TimeFormat.Style1);

            leaveButton.Clicked(() =>
            {
                CloseAnd(leave);
            });

            deviceButton.Clicked(() => Screens.Push(CyclingPairedDevicesScreenBase.CreateScreen(true)));

            settingsButton.Clicked(openSettings);

            customizationButton.Clicked(() => RouteTrainingScreen.OpenCustomizeScreen(RideScreenVariant.Route, trainingScreen));

            leaveAction = leave;


            getSecondsToStart = secondsToStartFunc;

            warmupTraining = warmup;
            routeTraining = training;

            // The training must be non-null here. A null warmup only makes Update skip its
            // refresh.
            titleLabel.text = training.TrainingDisplayName();

            Root.schedule.Execute(Update).Every(1000);
        }

        private void Update()
        {
            if (routeTraining == null || warmupTraining == null)
                return;

            // Only NetRider entries are counted, then one is added for the local user. Four net
            // riders display "5".
            var ridersCountWithoutUser = routeTraining.AllRiders.OfType<NetRider>().Count();
            var ridersCountWithUser = ridersCountWithoutUser + 1; // includes user on warmup screen
            ridersCountLabel.text = ridersCountWithUser.ToString();
            warmupTimeLabel.text = TimeFormatter.Format(warmupTraining.Time, TimeFormat.Style1);
            // The countdown function is called on every tick, so it must be non-null whenever both
            // trainings are set.
            countDownTimeLabel.text = TimeFormatter.Format(getSecondsToStart.Invoke(), TimeFormat.Style1);

            // Visibility follows ShiftingButtonsEnabled on the next tick.
            shiftingButtonsContainer.SetDisplay(ShiftingButtonsEnabled);
        }

        /// <summary>
        /// The dialog is closed first, then the leave callback runs.
        /// </summary>
        private void CloseAnd(Action action)
        {
            Close();
            action?.Invoke();
        }

        public override void OnEscape()
        {
            CloseAnd(leaveAction);
        }
    }
}
