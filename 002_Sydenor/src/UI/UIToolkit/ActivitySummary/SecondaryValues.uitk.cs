/*
 * Fills the secondary stats: average cadence, average speed, energy, total time, TSS and IF. A NaN
 * value counts as missing. Its block gets the disabled class and shows a dash instead of a number,
 * while any unit label keeps its formatted unit. Total time has no validity check, so it is always
 * formatted and never marked disabled.
 */
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.Backend.Utils;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary
{
    public class SecondaryValues : UitkTemplateScript
    {
        /// <summary>
        /// Shown in place of the number whenever a stat is NaN.
        /// </summary>
        private const string InvalidValue = "-";
        /// <summary>
        /// Toggled on each stat block according to whether its value is NaN.
        /// </summary>
        private const string DisabledClassName = "disabled";

        public SecondaryValues(VisualElement root) : base(root)
        {
        }

        public void Set(ActivitySummaryStatsViewModel data)
        {
            // The parts are formatted before the validity check; for a NaN value only the unit
            // part is shown.
            var cadenceParts = Units.FormatCadenceParts(data.AvgCadence);
            var avgCadence = Root.AssertQ("AvgCadence");
            avgCadence.EnableInClassList(DisabledClassName, !IsValid(data.AvgCadence));
            avgCadence.AssertQ<Label>("Value").text = IsValid(data.AvgCadence) ? cadenceParts[0] : InvalidValue;
            // Unlike the other blocks, the cadence unit label is looked up under a nested element
            // named AvgCadence inside the AvgCadence block.
            avgCadence.AssertQ("AvgCadence").AssertQ<Label>("Unit").text = cadenceParts[1];

            var speedParts = Units.FormatSpeedParts(data.AvgSpeed, UnitSystem, 1);
            var avgSpeed = Root.AssertQ("AvgSpeed");
            avgSpeed.EnableInClassList(DisabledClassName, !IsValid(data.AvgSpeed));
            avgSpeed.AssertQ<Label>("Value").text = IsValid(data.AvgSpeed) ? speedParts[0] : InvalidValue;
            avgSpeed.AssertQ<Label>("Unit").text = speedParts[1];

            var kcalParts = Units.FormatCaloriesParts(data.BurnedKCal);
            var energy = Root.AssertQ("Energy");
            energy.EnableInClassList(DisabledClassName, !IsValid(data.BurnedKCal));
            energy.AssertQ<Label>("Value").text = IsValid(data.BurnedKCal) ? kcalParts[0] : InvalidValue;
            energy.AssertQ<Label>("Unit").text = kcalParts[1];
            
            Root.AssertQ("TotalTime").AssertQ<Label>("Value").text = TimeFormatter.Format(data.TotalTime, TimeFormat.Style1);
            
            var tss = Root.AssertQ("TSS");
            tss.EnableInClassList(DisabledClassName, !IsValid(data.TSS));
            // TSS is rounded to a whole number, so 87.6 shows as "88".
            tss.AssertQ<Label>("Value").text = IsValid(data.TSS) ? data.TSS.ToString("0") : InvalidValue;
            
            var intensityFactor = Root.AssertQ("IF");
            intensityFactor.EnableInClassList(DisabledClassName, !IsValid(data.IF));
            // IF keeps three decimals, so 0.8456 shows as "0.846".
            intensityFactor.AssertQ<Label>("Value").text = IsValid(data.IF) ? data.IF.ToString("0.000") : InvalidValue;
        }
        
        /// <summary>
        /// Only NaN is rejected; zero, negative and infinite values pass and are formatted.
        /// </summary>
        private bool IsValid(double value) => !double.IsNaN(value);
    }
}
