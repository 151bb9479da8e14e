/*
 * Four panels that `LiveSegmentWidget` switches between: approaching, in progress, record beaten
 * and final result. Each constructor looks up its labels under its own root and hides that root.
 * Each `Set` method only fills text, colours and inner rows from the backend models. Which panel
 * is visible is decided by the caller, not here.
 */
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Training.LiveSegment;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.Utils;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.LiveSegment
{
    /// <summary>
    /// Approach panel, filled with the name, total length and total ascent of a segment the rider
    /// is nearing.
    /// </summary>
    public class LiveSegmentInfoView : UitkTemplateScript
    {
        private readonly Label infoLabel;
        private readonly Label segmentName;
        private readonly Label totalDistance;
        private readonly Label totalClimb;

        public LiveSegmentInfoView(VisualElement root) : base(root)
        {
            infoLabel = root.AssertQ<Label>("InfoLabel");

            var dataContainer = root.AssertQ<VisualElement>("Segment");
            segmentName = dataContainer.AssertQ<Label>("Title");

            var stats = root.AssertQ<VisualElement>("TotalDistance");
            totalDistance = stats.AssertQ<Label>("Value");

            var quickInfo = root.AssertQ<VisualElement>("TotalClimb");
            totalClimb = quickInfo.AssertQ<Label>("Value");

            // The title's container is shown here, while the panel root itself starts hidden.
            segmentName.parent.SetDisplay();
            Root.SetDisplay(false);
        }

        public void Set(TrainingLiveSegment segment)
        {
            // The heading is re-read from translations and upper-cased on every `Set`.
            infoLabel.text = I18n.Get("LiveSegmentsApproachingLabel").ToUpper();
            totalDistance.text = Units.FormatDistance(segment.Length, UnitSystem);
            totalClimb.text = Units.FormatClimb(segment.Data.Ascent, UnitSystem);

            segmentName.text = segment.Data.Name;
        }
    }
    
    /// <summary>
    /// Notice panel shown when a finished segment beat the best time or the rider's personal
    /// record.
    /// </summary>
    public class LiveSegmentOvercomeView : UitkTemplateScript
    {
        private const string TextKom = "KOM";
        private const string TextQom = "QOM";

        private readonly Label segmentName;

        private readonly Label overcomeText;

        public LiveSegmentOvercomeView(VisualElement root) : base(root)
        {
            var dataContainer = root.AssertQ<VisualElement>("Segment");
            segmentName = dataContainer.AssertQ<Label>("Title");

            overcomeText = root.AssertQ<Label>("OvercomeText");

            Root.SetDisplay(false);
        }

        public void Set(LiveSegmentResult result)
        {
            segmentName.text = result.Name;

            // `RiderGender` 0 selects KOM; any other value selects QOM.
            var text = result.RiderGender == 0 ? TextKom : TextQom;

            // Best time takes precedence: if both records were beaten, only the best-time message
            // is shown. If neither was beaten, the label keeps its previous text;
            // `LiveSegmentWidget` only calls this when one of them is true.
            if (result.OvercomeBest)
            {
                overcomeText.text = I18n.Other.Get("liveSegmentsOvercomeBestTimeNotification", text);
            }
            else if (result.OvercomePr)
            {
                overcomeText.text = I18n.Other.Get("liveSegmentsOvercomePrTimeNotification", true);
            }
        }
    }
    
    /// <summary>
    /// Live panel for the segment being ridden, refreshed by `LiveSegmentWidget` every frame.
    /// </summary>
    public class LiveSegmentProgressView : UitkTemplateScript
    {
        private readonly Label segmentName;
        private readonly Label remainingDistance;
        private readonly Label remainingClimb;
        private readonly Label time;
        private readonly ProgressBar progressBar;

        public LiveSegmentProgressView(VisualElement root) : base(root)
        {
            var dataContainer = root.AssertQ<VisualElement>("Segment");
            segmentName = dataContainer.AssertQ<Label>("Title");

            var stats = root.AssertQ<VisualElement>("RemainingDistance");
            remainingDistance = stats.AssertQ<Label>("Value");

            var quickInfo = root.AssertQ<VisualElement>("RemainingClimb");
            remainingClimb = quickInfo.AssertQ<Label>("Value");
            
            var overallStats = root.AssertQ<VisualElement>("Time");
            time = overallStats.AssertQ<Label>("Value");
            
            progressBar = root.AssertQ<ProgressBar>("ProgressBar");
            
            Root.SetDisplay(false);
        }

        public void Set(ActiveLiveSegment segment)
        {
            segmentName.text = segment.SegmentName;
            // Remaining distance and climb are clamped at zero, so an overshoot such as -12 m
            // shows as 0.
            remainingDistance.text = Units.FormatDistance(System.Math.Max(0, segment.RemainingDistance), UnitSystem);
            remainingClimb.text = Units.FormatClimb(System.Math.Max(0, segment.RemainingClimb), UnitSystem);
            time.text = TimeFormatter.Format(segment.SegmentTime, TimeFormat.Style16);
            // Progress is taken as a 0–1 fraction and scaled for the bar, e.g. 0.42 becomes 42.
            progressBar.SetValueWithoutNotify((float)segment.SegmentProgress * 100f);
        }
    }
    
    /// <summary>
    /// Final panel with the segment time and, for premium connections only, differences to the best
    /// time and the personal record.
    /// </summary>
    public class LiveSegmentResultView : UitkTemplateScript
    {
        private const string TextKom = "KOM";
        private const string TextQom = "QOM";
        private const string TextPr = "PR";
        
        private readonly Label segmentName;
        private readonly Label finalTime;
        private readonly Label prTime;
        private readonly Label bestTime;
        private readonly VisualElement timeDifferences;
        
        public LiveSegmentResultView(VisualElement root) : base(root)
        {
            var dataContainer = root.AssertQ<VisualElement>("Segment");
            segmentName = dataContainer.AssertQ<Label>("Title");

            var stats = root.AssertQ<VisualElement>("FinalTime");
            finalTime = stats.AssertQ<Label>("Value");

            timeDifferences = root.AssertQ("TimeDifferences");
            
            prTime = root.AssertQ<Label>("PrTime");
            bestTime = root.AssertQ<Label>("BestTime");
            
            Root.SetDisplay(false);
        }

        public void Set(LiveSegmentResult result, LiveSegmentConnectionType connectionType)
        {
            var timeInSeconds = result.Time;
            // Any connection type other than Premium counts as basic.
            var basic = connectionType != LiveSegmentConnectionType.Premium;
            
            segmentName.text = result.Name;
            finalTime.text = TimeFormatter.Format(timeInSeconds, TimeFormat.Style3);

            // Basic connections show only the name and final time; the whole differences block is
            // hidden.
            if (basic)
            {
                timeDifferences.SetDisplay(false);
                return;
            }

            var text = result.RiderGender == 0 ? TextKom : TextQom;

            // A best time within 0.1 s of zero counts as absent and its row is hidden, e.g. 0.05
            // hides it while 95.3 shows it.
            if (System.Math.Abs(result.TimeBest - 0) > 0.1)
            {
                var differenceText = LiveSegmentResultHelper.GetDifferenceTime(timeInSeconds, result.TimeBest, TimeFormat.Style3);

                bestTime.text = differenceText + " " + text;
                // Positive700 marks a beaten best time; otherwise the default text colour is used.
                bestTime.style.color = result.OvercomeBest ? Sydenor.UI.Common.Consts.Colors.Design3.Semantic.Positive700 : Sydenor.UI.Common.Consts.Colors.Design3.Text.Default;
                
                // The differences block is shown as soon as either row has a value.
                timeDifferences.SetDisplay();
                bestTime.SetDisplay();
            }
            else
            {
                bestTime.SetDisplay(false);
            }
            
            // Same rule as for the best time: a personal record within 0.1 s of zero hides the PR
            // row.
            if (System.Math.Abs(result.TimePr - 0) > 0.1)
            {
                var differenceText = LiveSegmentResultHelper.GetDifferenceTime(timeInSeconds, result.TimePr, TimeFormat.Style3);

                prTime.text = differenceText + " " + TextPr;
                prTime.style.color = result.OvercomePr ? Sydenor.UI.Common.Consts.Colors.Design3.Semantic.Positive700 : Sydenor.UI.Common.Consts.Colors.Design3.Text.Default;
                
                timeDifferences.SetDisplay();
                prTime.SetDisplay();
            }
            else
            {
                prTime.SetDisplay(false);
            }   
        }
    }
}
