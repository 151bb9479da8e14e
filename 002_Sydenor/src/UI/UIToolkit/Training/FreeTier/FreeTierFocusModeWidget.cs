/*
 * Shows reverse trial distance progress in focus mode as a single label. The root starts hidden.
 * Once Init supplies a controller, each Update either hides the root when the controller reports
 * no need to update, or writes the ridden and total distances in the user's unit system and shows
 * the root.
 */
using Sydenor.Backend.Utils;
using Sydenor.UI.ReverseTrial;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.FreeTier
{
    /// <summary>
    /// Widget showing reverse trial progress during training using native distance units
    /// </summary>
    public class FreeTierFocusModeWidget : UitkTemplateScript
    {
        private readonly Label _progressLabel;

        private ReverseTrialController _controller;

        public FreeTierFocusModeWidget(VisualElement root) : base(root)
        {
            _progressLabel = root.AssertQ<Label>("ProgressLabel");

            Root.SetDisplay(false);
        }

        public void Init(ReverseTrialController reverseTrialController)
        {
            _controller = reverseTrialController;
        }

        protected override void Update()
        {
            base.Update();

            // Without a controller the widget keeps its current display state, which is hidden
            // from construction.
            if (_controller == null) { return; }

            if (!_controller.ShouldUpdate)
            {
                Root.SetDisplay(false);
                return;
            }

            var metersInNativeUnits = Units.ConvertDistance(_controller.MetersRidden, UnitSystem, true, Unit.Meter);
            var totalInNativeUnits = Units.ConvertDistance(_controller.TotalMetersAvailable, UnitSystem, true, Unit.Meter);
            var unitText = UnitFormatter.FormatUnit(UnitSystem == UnitSystem.Metric ? Unit.Kilometer : Unit.Mile);

            // Only whole numbers are shown, unlike the full free-tier widget: 12.7 of 50 renders
            // as "13 / 50" followed by the unit text.
            _progressLabel.text = $"{metersInNativeUnits:0} / {totalInNativeUnits:0} {unitText}";

            Root.SetDisplay(true);
        }
    }
}
