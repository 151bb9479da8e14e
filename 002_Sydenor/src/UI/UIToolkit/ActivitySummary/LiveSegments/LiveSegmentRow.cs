/*
 * Fills one activity-summary row template with a live segment result: its name, time, distance,
 * ascent and average grade, plus PR and KOM difference labels and an achievement icon when the row
 * is not limited. All work happens once in the constructor, which finds each label by name in the
 * template root.
 */
using Sydenor.Backend.Utils;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using Sydenor.Utils;

namespace Sydenor.UI.UIToolkit.ActivitySummary.LiveSegments
{
    public class LiveSegmentRow : UitkTemplateScript
    {
        const string InvalidTime = "--:--";

        public LiveSegmentRow(UnityEngine.UIElements.VisualElement root, LiveSegmentResult segmentData, bool limited = false, bool overcomeSome = false) : base(root)
        {
            root.AssertQ<UnityEngine.UIElements.Label>("Segment").text = segmentData.Name;
            // A NaN time means there is no valid time, so the row shows the placeholder instead of
            // a formatted value.
            root.AssertQ<UnityEngine.UIElements.Label>("Time").text = double.IsNaN(segmentData.Time) ? InvalidTime : TimeFormatter.Format(segmentData.Time, TimeFormat.Style3);
            root.AssertQ<UnityEngine.UIElements.Label>("Distance").text = Units.FormatDistance(segmentData.LengthMeters, UnitSystem);
            root.AssertQ<UnityEngine.UIElements.Label>("Ascent").text = Units.FormatClimb(segmentData.AscentMeters, UnitSystem);
            root.AssertQ<UnityEngine.UIElements.Label>("AvgGrade").text = $"{segmentData.AverageGrade} %";

            var iconElement = root.AssertQ("Icon");
            var prElement = root.AssertQ<UnityEngine.UIElements.Label>("PR");
            var komElement = root.AssertQ<UnityEngine.UIElements.Label>("KOM");
            
            // The icon needs both a full row and the overcomeSome flag. In limited mode the PR and
            // KOM labels are hidden and keep their template text.
            iconElement.SetDisplay(!limited && overcomeSome);
            prElement.SetDisplay(!limited);
            komElement.SetDisplay(!limited);

            if (!limited)
            {
                // The helper can return null, and the placeholder is shown in that case.
                prElement.text = LiveSegmentResultHelper.GetDifferenceTime(segmentData.Time, segmentData.TimePr, TimeFormat.Style16) ?? InvalidTime;
                komElement.text = LiveSegmentResultHelper.GetDifferenceTime(segmentData.Time, segmentData.TimeBest, TimeFormat.Style16) ?? InvalidTime; 
                // The best time is checked before the PR, so a result that beats both gets only
                // the "kom" class. Classes are only added, which works because each row is built
                // once.
                if (segmentData.OvercomeBest)
                {
                    iconElement.EnableInClassList("kom", true);
                }
                else if (segmentData.OvercomePr)
                {
                    iconElement.EnableInClassList("pr", true);
                }
            }
        }
    }
}
