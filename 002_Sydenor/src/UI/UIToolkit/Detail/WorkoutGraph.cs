/*
 * Draws a workout's power profile over time, with rulers, an FTP marker and a tooltip for one
 * interval at a time. Set takes the chart data and fixes the graph range: duration across, highest
 * power up. It then adds one transparent, full-height child element per segment, sized by its
 * share of the duration, so pointer and focus events can be mapped to segments. The draw area
 * paints the whole profile, and a child paints only while it is the highlighted segment. That
 * segment is held in hoveredSegment and switched by hover, focus and blur, and the tooltip is
 * filled to match and centred over it.
 */
using System.Linq;
using Caliburn.Micro;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Common.Graph;
using UnityEngine;
using UnityEngine.UIElements;
using Units = Sydenor.Backend.Utils.Units;

namespace Sydenor.UI.UIToolkit.Detail
{
    public class WorkoutGraph : DetailContainerScript
    {
        private readonly HorizontalGraphRuler horizontalRuler;
        private readonly VerticalGraphRuler verticalRuler;
        private readonly VisualElement graphDrawArea;
        private readonly VisualElement hoverInfo;
        private readonly Label hoverInfoZone;
        private readonly Label hoverInfoTarget;
        private readonly Label hoverInfoCadence;
        private readonly Label hoverInfoDuration;
        private readonly VisualElement ftpIndicator;
        private readonly Label ftpIndicatorValue;
        private readonly Button ftpIndicatorButton;

        private readonly IWorkoutManager workoutManager;

        /// <summary>
        /// Null until Set runs, which DrawWorkoutGraph checks before drawing.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<WorkoutSegment> segments;
        private float userWeight;
        private int userFtp;
        /// <summary>
        /// x is the workout duration used for the horizontal axis, y the top of the power axis in
        /// watts; both are passed to the painter.
        /// </summary>
        private Vector2 graphRange;
        /// <summary>
        /// The segment child currently highlighted, or null; it is the only child that draws
        /// anything in DrawWorkoutSegment.
        /// </summary>
        private VisualElement hoveredSegment;

        public WorkoutGraph(VisualElement root, DetailPageDataGraphContainer<WorkoutChartViewModel> container)
            : this(root)
        {
            InitContainer(container);
        }

        public WorkoutGraph(VisualElement root)
            : base(root)
        {
            workoutManager = IoC.Get<IWorkoutManager>();

            this.RegisterContainerLoaded<DetailPageDataGraphContainer<WorkoutChartViewModel>>(Set);
            horizontalRuler = root.AssertQ<HorizontalGraphRuler>("HorizontalRuler");
            verticalRuler = root.AssertQ<VerticalGraphRuler>("VerticalRuler");
            graphDrawArea = root.AssertQ("GraphDrawArea");
            hoverInfo = root.AssertQ("HoverInfo");
            hoverInfoZone = hoverInfo.AssertQ<Label>("ZoneLabel");
            hoverInfoTarget = hoverInfo.AssertQ<Label>("TargetLabel");
            hoverInfoCadence = hoverInfo.AssertQ<Label>("CadenceLabel");
            hoverInfoDuration = hoverInfo.AssertQ<Label>("DurationLabel");
            ftpIndicator = root.AssertQ("FtpIndicator");
            ftpIndicatorValue = ftpIndicator.AssertQ<Label>("Value");
            ftpIndicatorButton = ftpIndicator.AssertQ<Button>("EditFtpButton");

            // The whole profile is painted in this callback each time the area is repainted, which
            // MarkDirtyRepaint at the end of Set requests.
            graphDrawArea.generateVisualContent += DrawWorkoutGraph;
            graphDrawArea.AddManipulator(new HoverManipulator { OnHover = OnHover, OnLeave = HideSegmentHighlight });
        }

        protected override void OnAttach(AttachToPanelEvent evt)
        {
            base.OnAttach(evt);
        }

        public void Set(DetailPageDataGraphContainer<WorkoutChartViewModel> container)
        {
            var workout = container.Data;
            // A missing segment list becomes empty so the Count and Max calls below don't fail.
            segments = container.Data.Segments ?? new System.Collections.Generic.List<WorkoutSegment>();
            userWeight = workout.UserWeight;
            userFtp = workout.UserFtp;
            // For an FTP test the graph is scaled against the target FTP from the workout manager
            // instead of the user's stored FTP, and the FTP marker is hidden further down.
            if (workout.IsFtpTest)
            {
                userFtp = workoutManager.GetTargetFtp();
            }

            // The axis top is the largest of 100 W, the FTP and the highest segment peak; for
            // example FTP 250 with a 375 W peak gives 375, and no segments with FTP 0 gives 100,
            // so the value used as a divisor below is at least 100.
            var maxVisualValue = Mathf.Max(100, userFtp, segments.Count > 0 ? segments.Max(x => x.MaxVisualValueInWatts(userFtp, userWeight)) : 0);

            graphRange = new Vector2(workout.Duration, maxVisualValue);

            horizontalRuler.Duration = workout.Duration;
            horizontalRuler.Type = HorizontalGraphRuler.DurationType.DurationInSeconds;
            verticalRuler.HighValue = maxVisualValue;
            verticalRuler.ValueType = SydenorAttribute.Power;

            hoverInfo.SetDisplay(false);
            // PositionHoverInfo needs the tooltip's laid-out width, so it is run again whenever
            // the tooltip's geometry changes.
            hoverInfo.RegisterCallback<GeometryChangedEvent>(_ => PositionHoverInfo());

            ftpIndicator.SetDisplay(!workout.IsFtpTest);
            // The marker's bottom offset is the FTP as a percentage of the axis top, matching the
            // vertical ruler's scale.
            ftpIndicator.style.bottom = Length.Percent(userFtp / maxVisualValue * 100);

            ftpIndicatorValue.text = Units.FormatPower(userFtp, UnitFormat.Style1);
            ftpIndicatorButton.Clicked(() => Screens.Push(new WorkoutSettingsScreenAddress(workout.Id, workout.RouteId, workout.RouteCanBeChanged)));

            // Old children are removed before rebuilding, so the area holds one child per segment
            // in segment order, which OnHover and NestedNavigation rely on.
            graphDrawArea.Clear();
            for (var i = 0; i < segments.Count; i++)
            {
                var segment = segments[i];
                var segmentElement = new VisualElement();
                // Each child's width is its segment's share of the total duration, so children
                // laid side by side line up with the drawn profile.
                segmentElement.style.width = Length.Percent(segment.Duration / workout.Duration * 100);
                segmentElement.style.height = Length.Percent(100);
                segmentElement.userData = segment;
                // Position picking and focusability let a child take pointer hits and navigation
                // focus; focus and blur then drive the same highlight as hovering.
                segmentElement.pickingMode = PickingMode.Position;
                segmentElement.focusable = true;
                segmentElement.generateVisualContent += DrawWorkoutSegment;
                segmentElement.RegisterCallback<FocusEvent>(_ => HighlightSegment(segmentElement));
                segmentElement.RegisterCallback<BlurEvent>(_ => HideSegmentHighlight(segmentElement));
                graphDrawArea.Add(segmentElement);
            }

            graphDrawArea.MarkDirtyRepaint();
        }

        private void DrawWorkoutGraph(MeshGenerationContext context)
        {
            // Nothing is drawn before Set runs or for a workout without segments.
            if (segments == null || segments.Count < 1)
            {
                return;
            }

            WorkoutGraphPainter.DrawWorkoutProfile(context, segments, graphRange.x, userWeight, userFtp, graphRange.y);
        }

        private void DrawWorkoutSegment(MeshGenerationContext context)
        {
            // Every child repaints through here, but only the highlighted one draws, and only if
            // its userData holds a WorkoutSegment.
            if (hoveredSegment != context.visualElement || !(hoveredSegment.userData is WorkoutSegment segment))
            {
                return;
            }

            WorkoutGraphPainter.DrawWorkoutSegment(context, segment, userWeight, userFtp, graphRange.y, 1);
        }

        private void OnHover(Vector2 pos)
        {
            // pos is tested against each child's layout rectangle, which is relative to the draw
            // area; the first match is highlighted, and a position over no child clears the
            // highlight.
            foreach (var segmentElement in graphDrawArea.ChildrenList())
            {
                if (segmentElement.layout.Contains(pos))
                {
                    HighlightSegment(segmentElement);
                    return;
                }
            }

            HideSegmentHighlight();
        }

        private void HighlightSegment(VisualElement segmentElement)
        {
            // Repeated hover events over the same segment return early, so repaints and tooltip
            // updates happen only when the segment changes.
            if (hoveredSegment == segmentElement)
            {
                return;
            }

            // Both the old and new elements are marked dirty so the old highlight is erased and
            // the new one is drawn.
            hoveredSegment?.MarkDirtyRepaint();
            hoveredSegment = segmentElement;
            hoveredSegment.MarkDirtyRepaint();

            hoverInfo.SetDisplay(true);
            SetHoverInfo(segmentElement.userData as WorkoutSegment);
            PositionHoverInfo();
        }

        private void HideSegmentHighlight(VisualElement segmentElement)
        {
            // A blur from a child that is no longer highlighted is ignored, so it cannot hide a
            // highlight that has already moved to another segment.
            if (hoveredSegment != segmentElement)
            {
                return;
            }

            HideSegmentHighlight();
        }

        private void HideSegmentHighlight()
        {
            hoveredSegment?.MarkDirtyRepaint();
            hoveredSegment = null;

            hoverInfo.SetDisplay(false);
        }

        private void SetHoverInfo(WorkoutSegment segment)
        {
            if (segment == null)
            {
                return;
            }

            // Ramps show start and end zones and watts, free rides only switch the tooltip's
            // class, and every other interval shows one zone and one target.
            if (segment.IntervalType == IntervalType.Ramp)
            {
                var startWatts = segment.PrimaryType.ConvertWorkoutUnitsToWatts(segment.PrimaryStartValue, userWeight, userFtp);
                var segmentStartInfo = FtpZoneInfo.GetSegmentZone(segment.PrimaryStartValue, userWeight, userFtp, segment.PrimaryType);
                var segmentStartZoneColor = segmentStartInfo.Color.ToHexRGB();
                var endWatts = segment.PrimaryType.ConvertWorkoutUnitsToWatts(segment.PrimaryEndValue, userWeight, userFtp);
                var segmentEndInfo = FtpZoneInfo.GetSegmentZone(segment.PrimaryEndValue, userWeight, userFtp, segment.PrimaryType);
                var segmentEndZoneColor = segmentEndInfo.Color.ToHexRGB();

                // Zones are compared by name; if they match, one coloured name is shown, otherwise
                // both names get rich-text colour tags and the label is set to white so the tags
                // set the colours.
                if (segmentStartInfo.Name == segmentEndInfo.Name)
                {
                    hoverInfoZone.text = segmentStartInfo.Name;
                    hoverInfoZone.style.color = segmentStartInfo.Color;
                }
                else
                {
                    hoverInfoZone.text = $"<color=#{segmentStartZoneColor}>{segmentStartInfo.Name}</color> - <color=#{segmentEndZoneColor}>{segmentEndInfo.Name}</color>";
                    hoverInfoZone.style.color = Colors.White;
                }

                hoverInfoTarget.text = $"{Units.FormatPowerParts(startWatts)[0]} - {Units.FormatPower(endWatts, UnitFormat.Style1)}";

                // Cadence is shown only when the secondary target is cadence with a positive
                // value; the shows-cadence class is added or removed to match.
                if (segment.SecondaryType == SegmentType.Cadence && segment.GetSecondaryValue() > 0)
                {
                    hoverInfo.AddToClassList("shows-cadence");
                    hoverInfoCadence.text = $"{Units.FormatCadenceParts(segment.SecondaryMin)[0]} - {Units.FormatCadence(segment.SecondaryMax)}";
                }
                else
                {
                    hoverInfo.RemoveFromClassList("shows-cadence");
                }

                hoverInfo.RemoveFromClassList("free-ride");
            }
            else if (segment.IntervalType == IntervalType.FreeRide)
            {
                // For free rides the zone, target and cadence labels are not rewritten, so they
                // keep the previous segment's text; only the classes change.
                hoverInfo.AddToClassList("free-ride");
                hoverInfo.RemoveFromClassList("shows-cadence");
            }
            else
            {
                var watts = segment.PrimaryType.ConvertWorkoutUnitsToWatts(segment.PrimaryValue, userWeight, userFtp);
                var intervalInfo = FtpZoneInfo.GetSegmentZone(segment.PrimaryValue, userWeight, userFtp, segment.PrimaryType);
                hoverInfoZone.text = intervalInfo.Name;
                hoverInfoZone.style.color = intervalInfo.Color;
                hoverInfoTarget.text = Units.FormatPower(watts, UnitFormat.Style1);

                if (segment.SecondaryType == SegmentType.Cadence && segment.GetSecondaryValue() > 0)
                {
                    hoverInfo.AddToClassList("shows-cadence");
                    hoverInfoCadence.text = Units.FormatCadence(segment.GetSecondaryValue());
                }
                else
                {
                    hoverInfo.RemoveFromClassList("shows-cadence");
                }

                hoverInfo.RemoveFromClassList("free-ride");
            }

            // The duration label is updated for every interval type.
            hoverInfoDuration.text = TimeFormatter.Format(segment.Duration, TimeFormat.Style3);
        }

        private void PositionHoverInfo()
        {
            // Skipped while the tooltip is hidden, not yet laid out, or when no segment is
            // highlighted, since the width and positions used below would not be meaningful.
            if (!hoverInfo.GetDisplay() || !hoverInfo.IsLayouted() || hoveredSegment == null)
            {
                return;
            }

            var hoverInfoWidth = hoverInfo.layout.width;
            var rect = hoverInfo.parent.contentRect;

            // The child's centre is mapped into the tooltip parent's coordinates, moved left by
            // half the tooltip width, then clamped inside the parent's content rect; for example
            // centre 20, width 100 and content from 0 to 400 gives -30, clamped to 0.
            var left = Mathf.Clamp(hoveredSegment.parent.ChangeCoordinatesTo(hoverInfo.parent, hoveredSegment.layout.center).x - hoverInfoWidth / 2, rect.xMin, rect.xMax - hoverInfoWidth);

            // Changes under 5 px are skipped; setting style.left changes the tooltip's geometry
            // and comes back here through the GeometryChanged callback, so this stops repeated
            // tiny updates.
            if (Mathf.Abs(hoverInfo.resolvedStyle.left - left) < 5)
            {
                return;
            }

            hoverInfo.style.left = left;
        }

        /// <summary>
        /// Links the background, each segment child and the FTP edit button for left and right
        /// moves, passing the segment list or its ends with the background or button as the other
        /// target, while up and down use the caller's instructions for all of them.
        /// </summary>
        public override void NestedNavigation(UitkNavigation navigation, UitkNavigation.NavInstruction up = default, UitkNavigation.NavInstruction down = default, UitkNavigation.NavInstruction left = default, UitkNavigation.NavInstruction right = default)
        {
            var background = Root.AssertQ("WorkoutGraphBackground");

            // These are the child elements built in Set, not the segments field, which this local
            // name hides.
            var segments = graphDrawArea.ChildrenList();

            background.Navigation(navigation)
                .Up(up)
                .Down(down)
                .Left(left)
                .Right(segments.FirstOrDefault(), ftpIndicatorButton)
                ;

            ftpIndicatorButton.Navigation(navigation)
                .Up(up)
                .Down(down)
                .Left(segments.LastOrDefault(), background)
                .Right(background)
                ;

            foreach (var segment in segments)
            {
                segment.Navigation(navigation)
                    .Up(up)
                    .Down(down)
                    .Left(segments, background)
                    .Right(segments, ftpIndicatorButton)
                    ;
            }
        }
    }
}
