/*
 * Renders a workout summary: planned interval blocks drawn by WorkoutGraphPainter, a line of
 * recorded power on top, a route profile panel and a box showing an FTP test result with a save
 * toggle. Set stores the workout, effort samples, weight and ftp, works out the shared vertical
 * range and asks both canvases to repaint. The paint callbacks read that stored state, and the
 * effort paint also rebuilds effortMapper, which the hover handling uses to find the plotted
 * sample nearest the pointer. Until Set has run, both paint callbacks return early and hovering
 * keeps the tooltip hidden.
 */
using PeldaRia.Utils.Formatters;
using System;
using System.Linq;
using PeldaRia.Utils;
using Sydenor.Backend.Activity.Summary.Model;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Common.Graph;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.ActivitySummary {
public class WorkoutGraph : UitkTemplateScript {
    /// <summary>
    /// Lowest value the vertical axis may span. For example, a peak sample of 150 W and a highest
    /// interval of 180 W still give a 200 W scale.
    /// </summary>
    private const float MinimumWattRange = 200f;
    private WorkoutDetail workoutData;
    private WorkoutRunEffortData workoutEffort;
    /// <summary>
    /// Watts shown at the full graph height. The axis label, the interval painter, the effort line
    /// and the hover mapper all share this value.
    /// </summary>
    private float graphRange;
    private float weight;
    private float ftp;

    #region UI Elements

    private readonly VisualElement mainGraph;
    private readonly HorizontalGraphRuler horizontalRuler;
    private readonly Label minVerticalLabel;
    private readonly Label maxVerticalLabel;
    private readonly VisualElement graphCanvas;
    private readonly VisualElement effortGraph;
    private readonly VisualElement hoverIndicator;
    private readonly VisualElement hoverInfo;
    private readonly VisualElement hoverInfoDurationIconTime;
    private readonly Label hoverInfoDurationLabel;
    private readonly VisualElement hoverInfoAltitudeIcon;
    private readonly Label hoverInfoAltitudeLabel;
    private readonly VisualElement hoverInfoTargetIcon;
    private readonly Label hoverInfoTargetLabel;
    private readonly Label hoverInfoEffortLabel;

    // Route Profile UI Elements
    private readonly VisualElement routeProfileBox;
    private readonly HorizontalGraphRuler routeHorizontalRuler;
    private readonly Label routeMinVerticalLabel;
    private readonly Label routeMaxVerticalLabel;
    private readonly VisualElement routeProfileCanvas;
    private readonly VisualElement routeHoverIndicator;

    private readonly VisualElement ftpTestBox;
    private readonly Label ftpOldLabel;
    private readonly Label ftpNewLabel;
    private readonly Toggle ftpUpdateToggle;
    
    #endregion

    /// <summary>
    /// The property pattern also gives false when the toggle is null.
    /// </summary>
    public bool SaveFtpToggleValue => ftpUpdateToggle is { value: true };

    public WorkoutGraph(VisualElement root, Action<bool> onToggleFtp) : base(root) {
        ftpTestBox = root.AssertQ("FtpTestBox");
        ftpOldLabel = ftpTestBox.AssertQ("OldFtp").AssertQ<Label>("Value");
        ftpNewLabel = ftpTestBox.AssertQ("NewFtp").AssertQ<Label>("Value");
        ftpUpdateToggle = ftpTestBox.AssertQ<Toggle>("UpdateFtpToggle");
        // The caller receives each new toggle value, including changes made by Set and ToggleFtp.
        ftpUpdateToggle.RegisterValueChangedCallback(evt => onToggleFtp(evt.newValue));
        
        mainGraph = root.AssertQ("WorkoutPlot");
        horizontalRuler = mainGraph.AssertQ<HorizontalGraphRuler>("HorizontalRuler");
        minVerticalLabel = mainGraph.AssertQ("VerticalRuler").AssertQ<Label>("BottomLabel");
        maxVerticalLabel = mainGraph.AssertQ("VerticalRuler").AssertQ<Label>("TopLabel");
        graphCanvas = mainGraph.AssertQ("GraphArea");
        effortGraph = graphCanvas.AssertQ("EffortGraph");
        hoverIndicator = graphCanvas.AssertQ("HoverIndicator");
        hoverInfo = mainGraph.AssertQ("HoverInfo");
        hoverInfoDurationIconTime = hoverInfo.AssertQ("DurationIconTime");
        hoverInfoDurationLabel = hoverInfo.AssertQ<Label>("DurationLabel");
        hoverInfoAltitudeIcon = hoverInfo.AssertQ("AltitudeIcon");
        hoverInfoAltitudeLabel = hoverInfo.AssertQ<Label>("AltitudeLabel");
        hoverInfoTargetIcon = hoverInfo.AssertQ("TargetIcon");
        hoverInfoTargetLabel = hoverInfo.AssertQ<Label>("TargetLabel");
        hoverInfoEffortLabel = hoverInfo.AssertQ<Label>("EffortLabel");

        // Route Profile
        routeProfileBox = root.AssertQ("RouteProfile");
        routeHorizontalRuler = routeProfileBox.AssertQ<HorizontalGraphRuler>("HorizontalRuler");
        routeMinVerticalLabel = routeProfileBox.AssertQ("VerticalRuler").AssertQ<Label>("BottomLabel");
        routeMaxVerticalLabel = routeProfileBox.AssertQ("VerticalRuler").AssertQ<Label>("TopLabel");
        routeProfileCanvas = routeProfileBox.AssertQ("Canvas");
        routeHoverIndicator = routeProfileBox.AssertQ("HoverIndicator");

        // Uses visible rather than display so the tooltip keeps its measured layout width, which
        // OnGraphHover needs in order to centre it.
        hoverInfo.visible = false;
        hoverIndicator.SetDisplay(false);
        routeHoverIndicator.SetDisplay(false);

        // Both canvases share the same handlers, so a local x position from either one drives the
        // effort indicator and the route indicator together.
        graphCanvas.AddManipulator(new HoverManipulator {
            OnHover = OnGraphHover,
            OnLeave = OnGraphLeave
        });

        routeProfileCanvas.AddManipulator(new HoverManipulator {
            OnHover = OnGraphHover,
            OnLeave = OnGraphLeave
        });

        // Interval blocks are painted on the canvas content container and the effort line on its
        // child effortGraph. Set brings that child to the front so the line stays above the
        // blocks.
        graphCanvas.contentContainer.generateVisualContent += DrawWorkoutGraph;
        effortGraph.generateVisualContent += DrawEffortGraph;
        
        routeProfileBox.SetDisplay(false);
    }

    /// <summary>
    /// Stays null until the effort graph has painted once. Each repaint replaces it with a closure
    /// over that paint's samples and size.
    /// </summary>
    private Func<float, (float effort, Vector2 uiPosition)> effortMapper;
    private Func<float, (float effort, Vector2 uiPosition)> routeProfileMapper;

    private void OnGraphHover(Vector2 localPosition) {
        // A missing mapper, no samples, or a nearest sample whose power is NaN all yield NaN, and
        // each of these hides the hover UI.
        var (effort, position) = effortMapper?.Invoke(localPosition.x) ?? (float.NaN, new Vector2());
        if (float.IsNaN(effort)) {
            OnGraphLeave();
            return;
        }

        hoverIndicator.style.left = position.x;
        hoverIndicator.style.top = position.y;
        hoverIndicator.SetDisplay(true);

        hoverInfo.visible = true;
        // Centres the tooltip on the point, clamped inside the graph. With a 100 px tooltip in a
        // 500 px graph, x = 20 gives -30 and clamps to 0, and x = 480 gives 430 and clamps to 400.
        hoverInfo.style.left = Mathf.Clamp(position.x - hoverInfo.layout.width / 2f, 0f, mainGraph.contentRect.width - hoverInfo.layout.width);
        hoverInfoDurationLabel.text = horizontalRuler.GetDurationStringAt(localPosition.x);
        hoverInfoDurationIconTime.SetDisplay(true);
        hoverInfoEffortLabel.text = Units.FormatPower(effort, UnitFormat.Style1);
        var workoutSegment = GetHoverWorkoutSegment(localPosition.x);
        if (workoutSegment == null) {
            //No target Power
            hoverInfoTargetIcon.SetDisplay(false);
            hoverInfoTargetLabel.SetDisplay(false);
        }else{
            hoverInfoTargetIcon.SetDisplay(true);
            hoverInfoTargetLabel.SetDisplay(true);
            
            // A ramp shows its start and end targets in watts, each wrapped in a rich-text colour
            // tag for its zone. The base colour is white so the dash between them stays neutral,
            // and the icon takes the start zone's colour.
            if (workoutSegment.IntervalType == IntervalType.Ramp) {
                
                var wattLow = workoutSegment.PrimaryType.ConvertWorkoutUnitsToWatts(workoutSegment.PrimaryStartValue, weight, ftp);
                var wattHigh = workoutSegment.PrimaryType.ConvertWorkoutUnitsToWatts(workoutSegment.PrimaryEndValue, weight, ftp);
                
                var lowColor = FtpZoneInfo.GetSegmentZone(workoutSegment.PrimaryStartValue, ftp, weight,workoutSegment.PrimaryType).Color;
                var highColor = FtpZoneInfo.GetSegmentZone(workoutSegment.PrimaryEndValue, ftp, weight,workoutSegment.PrimaryType).Color;

                var lowColorHex = ColorUtils.ToHexRGB(lowColor);
                var highColorHex = ColorUtils.ToHexRGB(highColor);
                hoverInfoTargetLabel.text = $"<color=#{lowColorHex}>{wattLow:0}</color> - <color=#{highColorHex}>{wattHigh:0} W</color>";
                hoverInfoTargetLabel.style.color = Color.white;
                
                hoverInfoTargetIcon.style.unityBackgroundImageTintColor = lowColor;
            } else if (workoutSegment.IntervalType == IntervalType.FreeRide) {
                
                // A free ride has no target, so the label shows translated text and is coloured by
                // the zone that GetSegmentZone returns for a value of 0.
                var color = FtpZoneInfo.GetSegmentZone(0, ftp, weight,workoutSegment.PrimaryType).Color;
                
                hoverInfoTargetLabel.text = I18n.Get("FreeRideSegmentLabel").ToUpper();
                hoverInfoTargetLabel.style.color = color;
                
                hoverInfoTargetIcon.style.unityBackgroundImageTintColor = color;
            } else {
                // Any other interval has a single target, converted from workout units to watts
                // using weight and ftp.
                var watt = workoutSegment.PrimaryType.ConvertWorkoutUnitsToWatts(workoutSegment.PrimaryValue, weight, ftp);
                var color = FtpZoneInfo.GetSegmentZone(workoutSegment.PrimaryValue, ftp, weight,workoutSegment.PrimaryType).Color;
                
                hoverInfoTargetLabel.text = Units.FormatPower(watt, UnitFormat.Style1);
                hoverInfoTargetLabel.style.color = color;

                hoverInfoTargetIcon.style.unityBackgroundImageTintColor = color;
            }
        }
        
        // Route Profile
        if (routeProfileBox.GetDisplay() && routeProfileMapper != null) {
            var (altitude, routePosition) = routeProfileMapper(localPosition.x);
            routeHoverIndicator.style.left = routePosition.x;
            routeHoverIndicator.style.top = routePosition.y;
            routeHoverIndicator.SetDisplay(true);
            
            // Altitude is shown as whole metres.
            hoverInfoAltitudeLabel.text = $"{altitude:0} m";
            hoverInfoAltitudeIcon.SetDisplay(true);
            hoverInfoAltitudeLabel.SetDisplay(true);
        }else{
            routeHoverIndicator.SetDisplay(false);
            hoverInfoAltitudeIcon.SetDisplay(false);
            hoverInfoAltitudeLabel.SetDisplay(false);
        }
    }

    /// <summary>
    /// Walks the intervals, adding up pixel widths proportional to duration, and returns the first
    /// interval whose right edge is at or past the pointer. With durations of 60 s and 120 s, a
    /// total of 180 s and a 360 px canvas, the widths are 120 px and 240 px, so x = 150 selects the
    /// second interval. Past the last edge it returns null.
    /// </summary>
    private WorkoutSegment GetHoverWorkoutSegment(float localPosX) {
        if (workoutData?.Intervals == null || workoutData.Intervals.Count == 0) {
            return null;
        }
        
        var intervals = workoutData.Intervals;
        var widths = intervals.Select(x => x.Duration / workoutData.Duration * graphCanvas.contentRect.width).ToArray();
        double heightSum = 0;
        
        for (var i = 0; i < intervals.Count; i++) {
            var width = widths[i];
            heightSum += width;
            if (localPosX <= heightSum) {
                return intervals[i];
            }
        }

        return null;
    }
    
    public void ToggleFtp() {
        // Flipping the value fires the callback registered in the constructor, so onToggleFtp runs
        // as well.
        ftpUpdateToggle.value = !ftpUpdateToggle.value;
    }

    private void OnGraphLeave() {
        hoverInfo.visible = false;
        hoverIndicator.SetDisplay(false);
        routeHoverIndicator.SetDisplay(false);
    }

    /// <summary>
    /// Every field is stored before the repaints are requested, because the paint callbacks read
    /// these fields rather than the arguments.
    /// </summary>
    public void Set(WorkoutDetail workout, WorkoutRunEffortData effort, ActivitySummaryFtpTestViewModel ftpTestResult ,float weight, float ftp) {
        
        workoutData = workout;
        workoutEffort = effort;
        this.weight = weight;
        this.ftp = ftp;
        
        if (workout.ShouldShowSaveFtpResult(ftpTestResult)) {
            ftpTestBox.SetDisplay(true);
            ftpNewLabel.text = $"{ftpTestResult.NewFtp:0}";
            ftpOldLabel.text = $"{ftpTestResult.UserFtp:0}";
            // The toggle starts checked only when the test reports a higher FTP.
            ftpUpdateToggle.value = ftpTestResult.FtpIncreased;
        } else {
            ftpTestBox.SetDisplay(false);
        }
        
        var intervalMax = 0f;
        if (workout.Intervals != null && workout.Intervals.Count > 0) {
            intervalMax = workout.Intervals.Max(x => x.MaxVisualValueInWatts(ftp, weight));
        }
        
        // Range is the largest of the peak recorded power, the highest interval target and the
        // floor. A 310 W sample with 280 W intervals gives 310.
        graphRange = Mathf.Max(
            effort.PowerSamples.Any() ? (float)effort.PowerSamples.Max() : 0f, 
            intervalMax,
            MinimumWattRange
        );
        // The ruler spans the same duration in seconds that the paint and hover code use to map x
        // to time.
        horizontalRuler.Duration = workout.Duration;
        horizontalRuler.Type = HorizontalGraphRuler.DurationType.DurationInSeconds;
        minVerticalLabel.text = Units.FormatPower(0d);
        maxVerticalLabel.text = Units.FormatPower(graphRange);

        // Keeps the effort line and the hover dot drawn above the interval blocks.
        effortGraph.BringToFront();
        hoverIndicator.BringToFront();

        // The interval blocks and the effort graph are repainted here. The effort repaint rebuilds
        // effortMapper with the new data and range.
        graphCanvas.contentContainer.MarkDirtyRepaint();
        effortGraph.MarkDirtyRepaint();
    }

    private void DrawWorkoutGraph(MeshGenerationContext context) {
        // With no intervals nothing is drawn, even when effort samples exist.
        if (workoutData == null || workoutEffort == null || workoutData.Intervals.IsNullOrEmpty()) {
            return;
        }

        WorkoutGraphPainter.DrawWorkoutProfile(context, workoutData, weight, ftp, graphRange);
    }

    private void DrawEffortGraph(MeshGenerationContext mgc) {
        if (workoutData == null || workoutEffort == null) {
            return;
        }
        
        var effortRect = effortGraph.contentRect;
        // Skips painting while the element is at most 10 px in either dimension, for example
        // before layout has sized it.
        if (effortRect.width <= 10 || effortRect.height <= 10) {
            return;
        }

        var vec = mgc.painter2D;
        vec.strokeColor = new Color(0.78f, 0.17f, 0.96f);
        vec.lineWidth = 4;
        vec.lineJoin = LineJoin.Round;
        
        var durationInSeconds = workoutData.Duration;
        var effortData = WorkoutGraphPainter.PrepareEffortData(workoutEffort);
        // Tolerance equal to the seconds that 3 px cover. A 600 px width and a 3600 s workout give
        // 18 s, which is passed to the downsampler.
        var epsilon = 3f / effortRect.width * durationInSeconds;
        var downsampledValues = WorkoutGraphPainter.DownsampleEffortData(effortData.PowerSamples, epsilon);
        var shouldBegin = true;
        foreach (var value in downsampledValues) {
            // A NaN power value ends the current stroke, and drawing restarts at the next valid
            // sample, so gaps in the recording show as breaks in the line.
            if (float.IsNaN(value.y)) {
                if (!shouldBegin) {
                    vec.Stroke();
                    shouldBegin = true;
                }
                continue;
            }
            var x = value.x / durationInSeconds * effortRect.width;
            // Scaled to the range and then subtracted from the height, because UI y grows
            // downward. A value equal to graphRange lands at y = 0, the top.
            var y = value.y / graphRange * effortRect.height;
            if (shouldBegin) {
                vec.BeginPath();
                vec.MoveTo(new Vector2(x, effortRect.height - y));
                shouldBegin = false;
            } else {
                vec.LineTo(new Vector2(x, effortRect.height - y));
            }
        }

        // Closes the last path when the data ends without a NaN value.
        if (!shouldBegin) {
            vec.Stroke();
        }

        // Converts the pointer x to seconds and does a linear search over this paint's downsampled
        // points for the nearest time. It returns that point's power and its position in UI space.
        // Because the closure captures this paint's rect, a resize takes effect only after the
        // next repaint.
        effortMapper = localPosition => {
            var timeInSeconds = localPosition / effortRect.width * durationInSeconds;
            var minDelta = float.MaxValue;
            var closestValue = new Vector2();
            foreach (var value in downsampledValues) {
                var delta = Mathf.Abs(value.x - timeInSeconds);
                if (delta < minDelta) {
                    minDelta = delta;
                    closestValue = value;
                }
            }

            // minDelta keeps its start value only when there are no points, which yields NaN so
            // the hover UI is hidden.
            if (Mathf.Approximately(minDelta, float.MaxValue)) {
                return (float.NaN, new Vector2());
            }

            return (closestValue.y, new Vector2(closestValue.x / durationInSeconds * effortRect.width, effortRect.height - closestValue.y / graphRange * effortRect.height));
        };
    }
}
}
