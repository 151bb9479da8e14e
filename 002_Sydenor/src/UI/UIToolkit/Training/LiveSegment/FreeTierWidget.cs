using I18N;
using Sydenor.UI.ReverseTrial;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using Sydenor.Utils;
using PeldaRia.Utils.Formatters;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.LiveSegment
{
    /// <summary>
    /// Shows how far the rider has got through the free-tier distance allowance. It stays hidden
    /// until Init supplies a controller and that controller reports ShouldUpdate.
    /// </summary>
    public class FreeTierWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        private readonly Label progressLabel;
        private readonly ProgressBar progressBar;

        private ReverseTrialController controller;

        public FreeTierWidget(VisualElement root) : base(root)
        {
            var infoLabel = root.AssertQ("ProgressValues").AssertQ<Label>("InfoLabel");
            
            progressLabel = root.AssertQ("ProgressValues").AssertQ<Label>("ProgressLabel");
            progressBar = root.AssertQ<ProgressBar>("ProgressBar");

            infoLabel.text = I18n.Get("ReverseTrialFreeTier");
            
            Root.SetDisplay(false);
        }

        public void Init(ReverseTrialController reverseTrialController)
        {
            controller = reverseTrialController;
        }

        protected override void Update()
        {
            base.Update();
            // With no controller the widget keeps whatever display state it had, which is hidden
            // from construction.
            if (controller == null)
            {
                return;
            }

            if (!controller.ShouldUpdate)
            {
                Root.SetDisplay(false);
                return;
            }

            // The last argument is passed as true so that the converted value is in kilometres or
            // miles, matching the unit label built below.
            var metersRidden = Units.ConvertDistance(controller.MetersRidden, UnitSystem, true);
            var totalMetersAvailable =
                Units.ConvertDistance(controller.TotalMetersAvailable, UnitSystem, true);
            var unit = UnitFormatter.FormatUnit(UnitSystem == global::PeldaRia.Utils.Units.UnitSystem.Metric
                ? Unit.Kilometer
                : Unit.Miles);
            
            progressLabel.text = $"{metersRidden:0.0} / {totalMetersAvailable:0.0} {unit}";

            // The ratio uses raw meters, not the converted values. For example 2500 of 10000
            // meters gives 0.25, and the bar is set to 25. A zero allowance makes the float
            // division yield Infinity or NaN rather than throw.
            var percentage = controller.MetersRidden / (float)controller.TotalMetersAvailable;
            progressBar.SetValueWithoutNotify(percentage * 100);
            
            Root.SetDisplay(true);
        }
    }
}
