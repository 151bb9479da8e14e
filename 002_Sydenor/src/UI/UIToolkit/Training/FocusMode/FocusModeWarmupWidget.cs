/*
 * Shows the warm-up timer in focus mode with buttons to leave, start the ride, open devices or
 * open settings. The constructor shows a zeroed time and registers a refresh once per second. That
 * refresh does nothing until Init stores the warm-up training. Init then wires the buttons and
 * shows the widget.
 */
using System;
using Sydenor.Backend.Training.Route;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Shifting;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.FocusMode
{
    public class FocusModeWarmupWidget : UitkTemplateScript
    {
        private readonly Label warmupTimeLabel;

        private readonly Button leaveButton;
        private readonly Button startButton;
        private readonly Button devicesButton;
        private readonly Button settingsButton;
        private readonly ShiftingWidget shiftingWidget;

        private WarmupTraining warmupTraining;

        public FocusModeWarmupWidget(VisualElement root) : base(root)
        {
            warmupTimeLabel = Root.AssertQ<VisualElement>("Timer").AssertQ<Label>("Value");
            leaveButton = Root.AssertQ<Button>("LeaveButton");
            startButton = Root.AssertQ<Button>("StartButton");
            devicesButton = Root.AssertQ<Button>("DevicesButton");
            settingsButton = Root.AssertQ<Button>("SettingsButton");
            shiftingWidget = new ShiftingWidget(Root.AssertQ("ShiftingWidget"));

            warmupTimeLabel.text = TimeFormatter.Format(0, TimeFormat.Style1);
            RegisterUpdateFunc(WarmUpUpdate, TimeSpan.FromSeconds(1));
        }

        public void Init(WarmupTraining warmup, Action start, Action leave, Action openSettings, Action openDevices)
        {
            // Leave and start pass their actions through HideAnd, while devices and settings call
            // theirs directly without hiding this widget.
            leaveButton.Clicked(() => HideAnd(leave));
            startButton.Clicked(() => HideAnd(start));
            devicesButton.Clicked(openDevices);
            settingsButton.Clicked(openSettings);

            shiftingWidget.Init();

            warmupTraining = warmup;
            SetDisplay(true);
        }

        private void WarmUpUpdate()
        {
            if (warmupTraining == null) { return; }

            // Reads the warm-up time on each one-second tick, formatted in the same style as the
            // initial zero.
            warmupTimeLabel.text = TimeFormatter.Format(warmupTraining.Time, TimeFormat.Style1);
        }
    }
}
