/*
 * Shows the elapsed time of a focus-mode cooldown and wires its finish button. The constructor
 * shows a zeroed time and registers a refresh once per second. That refresh does nothing until
 * Init stores the cooldown training, so the zero text stays until then. Init also turns the widget
 * on.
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
    public class FocusModeCooldownWidget : UitkTemplateScript
    {
        private readonly Label _timeLabel;
        private readonly Button _finishButton;
        private readonly ShiftingWidget _shiftingWidget;

        private CooldownTraining _cooldownTraining;

        public FocusModeCooldownWidget(VisualElement root) : base(root)
        {
            _timeLabel = Root.AssertQ<VisualElement>("Timer").AssertQ<Label>("Value");
            _finishButton = Root.AssertQ<Button>("FinishButton");
            _shiftingWidget = new ShiftingWidget(Root.AssertQ("ShiftingWidget"));

            _timeLabel.text = TimeFormatter.Format(0, TimeFormat.Style1);
            RegisterUpdateFunc(CooldownUpdate, TimeSpan.FromSeconds(1));
        }

        public void Init(CooldownTraining cooldown, Action finish)
        {
            // The finish callback is passed through HideAnd rather than called directly, so
            // pressing the button is tied to hiding this widget.
            _finishButton.Clicked(() => HideAnd(finish));

            _shiftingWidget.Init();

            _cooldownTraining = cooldown;

            SetDisplay(true);
        }

        private void CooldownUpdate()
        {
            if (_cooldownTraining == null) { return; }

            _timeLabel.text = TimeFormatter.Format(_cooldownTraining.Time, TimeFormat.Style1);
        }
    }
}
