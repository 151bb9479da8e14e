/*
 * Shows reverse trial progress during training as a translated caption, a distance label and a
 * progress bar. The root starts hidden and stays hidden until Init supplies a controller and
 * Update finds that it should update. Each later Update converts the ridden and total meters into
 * the user's unit system and labels them as kilometers for metric or miles otherwise. It then sets
 * the bar and shows the root.
 */
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.ReverseTrial;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.FreeTier
{
    /// <summary>
    /// Widget showing reverse trial progress during training using native distance units
    /// </summary>
    public class FreeTierWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        private readonly Label _progressLabel;
        private readonly ProgressBar _progressBar;

        private ReverseTrialController _controller;

        public FreeTierWidget(VisualElement root) : base(root)
        {
            var progressValues = root.AssertQ("ProgressValues");
            var infoLabel = progressValues.AssertQ<Label>("InfoLabel");
            _progressLabel = progressValues.AssertQ<Label>("ProgressLabel");
            _progressBar = root.AssertQ<ProgressBar>("ProgressBar");

            // The caption is fixed at construction from the translation table; only the distances
            // and the bar change on each update.
            infoLabel.text = I18n.Get("ReverseTrialFreeTier");

            Root.SetDisplay(false);
        }

        public void Init(ReverseTrialController reverseTrialController)
        {
            _controller = reverseTrialController;
        }

        protected override void Update()
        {
            base.Update();

            if (_controller == null)
            {
                return;
            }

            if (!_controller.ShouldUpdate)
            {
                Root.SetDisplay(false);
                return;
            }

            var metersInNativeUnits = Units.ConvertDistance(_controller.MetersRidden, UnitSystem, true, Unit.Meter);
            var totalInNativeUnits = Units.ConvertDistance(_controller.TotalMetersAvailable, UnitSystem, true, Unit.Meter);
            var unitText = UnitFormatter.FormatUnit(UnitSystem == UnitSystem.Metric ? Unit.Kilometer : Unit.Mile);

            // One decimal place is shown: 12.34 of 50 renders as "12.3 / 50.0" followed by the
            // unit text.
            _progressLabel.text = $"{metersInNativeUnits:0.0} / {totalInNativeUnits:0.0} {unitText}";

            // The bar works from raw meters rather than converted values: 5000 of 20000 gives
            // 0.25, which is set as 25. SetValueWithoutNotify writes the value without raising a
            // change event.
            var progress = _controller.MetersRidden / (float)_controller.TotalMetersAvailable;
            _progressBar.SetValueWithoutNotify(progress * 100f);

            Root.SetDisplay(true);
        }
    }
}
