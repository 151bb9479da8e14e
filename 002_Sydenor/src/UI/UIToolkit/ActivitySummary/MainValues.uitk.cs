/*
 * Fills the main activity totals: distance, elevation, moving time, experience and coins. Distance
 * and climb are formatted in the screen's UnitSystem and split into separate value and unit
 * labels. Both rewards are shown with a leading plus and group separators.
 */
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary
{
    public class MainValues : UitkTemplateScript
    {
        public MainValues(VisualElement root) : base(root)
        {
        }

        public void Set(int experience, int coins, ActivitySummaryStatsViewModel data)
        {
            // Elements are looked up again on every Set call rather than cached.
            var distance = Root.AssertQ("Distance");
            // Index 0 of the returned parts is the number text and index 1 is the unit text.
            var distanceParts = Units.FormatDistanceParts(data.Distance, UnitSystem);
            distance.AssertQ<Label>("Value").text = distanceParts[0];
            distance.AssertQ<Label>("Unit").text = distanceParts[1];
            var climb = Root.AssertQ("Elevation");
            var climbParts = Units.FormatClimbParts(data.Elevation, UnitSystem);
            climb.AssertQ<Label>("Value").text = climbParts[0];
            climb.AssertQ<Label>("Unit").text = climbParts[1];
            var time = Root.AssertQ("Time");
            time.AssertQ<Label>("Value").text = TimeFormatter.Format(data.MovingTime, TimeFormat.Style1);
            var exp = Root.AssertQ("Experience");
            // The n0 format adds group separators and no decimals; for example, 12345 shows as
            // "+12,345" under a culture that groups with commas.
            exp.AssertQ<Label>("Value").text = $"+{experience:n0}";
            var money = Root.AssertQ("Coins");
            money.AssertQ<Label>("Value").text = $"+{coins:n0}";
        }
    }
}
