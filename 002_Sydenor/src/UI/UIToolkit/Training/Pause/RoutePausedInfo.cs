/*
 * Shows the pause-screen summary for a route ride: the title, progress and coin labels, achieved
 * distance, climb and moving time, a career box, and an elevation profile drawn into ProfileBox.
 * SetData stores the view model and asks the graph to repaint. UI Toolkit then calls
 * DrawRouteProfile through generateVisualContent. That method samples the route geometry and maps
 * the samples to pixel positions. It colours the samples before and after the rider differently,
 * inserts an extra point at the rider and draws a filled mesh and a line. The rider marker is
 * moved in a callback scheduled from the drawing pass.
 */
using System.Linq;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Training.Menu.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Common.Graph;
using PeldaRia.Maths;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UIElements;
using Rect = UnityEngine.Rect;

namespace Sydenor.UI.UIToolkit.Training.Pause
{
    public class RoutePausedInfo : UitkTemplateScript
    {
        /// <summary>
        /// Both values are passed to the canvas mapping; the thickness is also the width of the
        /// drawn line.
        /// </summary>
        private const float BottomMargin = 108f;
        private const float GraphLineThickness = 8f;

        private readonly Label title;
        
        private readonly VisualElement graph;
        
        private readonly Label riddenLabel;
        private readonly Label coinsGainedLabel;

        private readonly Label toRideLabel;
        private readonly Label coinsToGainLabel;
        
        private readonly Label distanceDoneValue;
        private readonly Label distanceDoneUnit;
        private readonly Label climbDoneValue;
        private readonly Label climbDoneUnit;
        private readonly Label movingTime;

        private readonly PauseInfoCareerBox careerBox;

        private readonly VisualElement playerPositionMarker;
        private readonly VisualElement playerPositionTail;

        /// <summary>
        /// Kept because the repaint callback receives only a mesh context and must read the route
        /// and the rider position from here.
        /// </summary>
        private RouteTrainingPausedStatsViewModel viewModel;

        public RoutePausedInfo(VisualElement root) : base(root)
        {
            title = root.AssertQ<Label>("RouteNameLabel");
            graph = root.AssertQ("ProfileBox");
            playerPositionMarker = graph.AssertQ("PlayerPosition");
            playerPositionTail = playerPositionMarker.AssertQ("Tail");

            var progressInfo = graph.AssertQ("ProgressInfo");
            
            riddenLabel = progressInfo.AssertQ<Label>("Ridden");
            coinsGainedLabel = progressInfo.AssertQ("Done").AssertQ("Coins").AssertQ<Label>("Value");

            toRideLabel = progressInfo.AssertQ<Label>("ToRide");
            coinsToGainLabel = progressInfo.AssertQ("Todo").AssertQ("Coins").AssertQ<Label>("Value");
            
            var achievedBoxes = root.AssertQ("AchievedBoxes");
            distanceDoneValue = achievedBoxes.AssertQ("DistanceBox").AssertQ<Label>("ValueLabel");
            distanceDoneUnit = achievedBoxes.AssertQ("DistanceBox").AssertQ<Label>("UnitLabel");
            climbDoneValue = achievedBoxes.AssertQ("ClimbBox").AssertQ<Label>("ValueLabel");
            climbDoneUnit = achievedBoxes.AssertQ("ClimbBox").AssertQ<Label>("UnitLabel");
            
            movingTime = achievedBoxes.AssertQ("TimeBox").AssertQ<Label>("ValueLabel");
            
            careerBox = new PauseInfoCareerBox(root.AssertQ("CareerBox"));
            
            // Registered once; each later MarkDirtyRepaint on graph runs DrawRouteProfile again.
            graph.generateVisualContent += DrawRouteProfile;
        }
        
        public void SetData(RouteTrainingPausedStatsViewModel data)
        {
            if (data == null)
            {
                return;
            }

            viewModel = data;
            
            title.text = data.TrainingTitle.ToUpper();
            
            // The percentage is rounded to no decimals, so 42.6 is shown as "43%".
            riddenLabel.text = I18n.Get("PauseScreenRelativeDistanceDone", $"{data.PercentDistanceDone:0}%");
            coinsGainedLabel.text = $"+{data.CoinsGained}";
            
            toRideLabel.text = I18n.Get("PauseScreenRelativeDistanceTodo", Units.FormatDistance(data.RemainingDistance, UnitSystem));
            coinsToGainLabel.text = $"+{data.CoinsToGain}";
            
            var distanceParts = Units.FormatDistanceParts(data.RiderDistance, UnitSystem);
            distanceDoneValue.text = distanceParts[0];
            distanceDoneUnit.text = distanceParts[1];
            
            var climbParts = Units.FormatClimbParts(data.RiderClimb, UnitSystem);
            climbDoneValue.text = climbParts[0];
            climbDoneUnit.text = climbParts[1];
            
            movingTime.text = TimeFormatter.Format(data.MovingTimeInSeconds, TimeFormat.Style1);
            careerBox.Set(data.EarnedExperience, data.CareerSnapshot);
            // The profile depends on the stored view model, so without this call the graph would
            // keep showing its previous drawing.
            graph.MarkDirtyRepaint();
        }

        private void DrawRouteProfile(MeshGenerationContext mgc)
        {
            // Drawing is skipped when there is no route or geometry, when the root is hidden, or
            // when the geometry has fewer than three points.
            if (viewModel?.Route == null || !Root.GetDisplay() || viewModel.Route.Geometry == null || viewModel.Route.Geometry.Count < 3)
            {
                return;
            }
            var rect = mgc.visualElement.contentRect;

            const float PrintDistance = 277;
            const double HorizontalLength = 0.0;
            const float GraphMinimalHeight = 10;

            var routeDistance = (float)viewModel.Route.RouteOverview.DistanceMeters;
            // A zero rectangle stops drawing; otherwise its yMin and height are used below to
            // scale the sample heights.
            var graphRect = RouteGraphPainter.GetRouteCanvasMapping(viewModel.Route.Geometry, routeDistance, rect, GraphLineThickness, BottomMargin);
            if (graphRect == Rect.zero)
            {
                return;
            }
            var allSamples = RouteGraphPainter.PrepareRouteProfileSamples(viewModel.Route.Geometry,
                null, PrintDistance, GraphMinimalHeight, 1, HorizontalLength);
            var sampleCount = allSamples.Count;

            // Heights are scaled to 0..1 within graphRect and then flipped, because y grows
            // downward. With y = h - n*(h-8) - 8, n=0 gives h-8 and n=1 gives 0. For h=200 and
            // n=0.5 this gives 96.
            var normalizedHeights = allSamples.Select(x => (x.heightValue - graphRect.yMin) / graphRect.height);
            var yPositions = normalizedHeights.Select(x => rect.height - x * (rect.height - 8) - 8).ToArray();
            // Samples are spaced evenly from 0 to the full width. For example, 5 samples on a
            // width of 400 give x = 0, 100, 200, 300, 400.
            var xPositions = Enumerable.Range(0, sampleCount).Select(i => (float) i / (sampleCount - 1) * rect.width).ToArray();
            // The rider's position as a fraction of the route distance; the same fraction sets the
            // colour split and the marker's x.
            var relativeRiderPosition = (float) viewModel.RiderCurrentPosition / routeDistance;

            var colorLeft = new Color(0.99f, 0.8f, 0f);
            var colorRight = new Color(0.44f, 0.06f, 0.91f);
            
            // A sample whose fraction along the list is below the rider's fraction gets colorLeft;
            // the sample at the rider and those after it get colorRight.
            var routeData = allSamples
                .Select((x, i) => new RouteGraphPainter.RouteDrawData
                {
                    X = xPositions[i],
                    Y = yPositions[i],
                    Color = (i / (sampleCount - 1f)) < relativeRiderPosition ? colorLeft : colorRight
                })
                .ToList();
            
            // This is the segment that holds the rider, clamped so that index+1 stays valid. A
            // fraction of 0.55 with 5 samples gives floor(2.2) = 2; a fraction of 1.0 gives 4,
            // which is clamped to 3.
            var riderPositionIndex = Mathf.Clamp(Mathf.FloorToInt(relativeRiderPosition * (sampleCount -1)), 0, sampleCount - 2);
            // The rider's y comes from VTMath.Lerp, given the segment's two end points and the
            // rider's x, so the marker sits on the drawn profile line.
            var riderPosition = new Vector2(relativeRiderPosition * rect.width,
                VTMath.Lerp(xPositions[riderPositionIndex], yPositions[riderPositionIndex], xPositions[riderPositionIndex + 1], yPositions[riderPositionIndex + 1], relativeRiderPosition * rect.width));
            // Inserted just after the segment start, so the point list stays in x order and the
            // colour changes exactly at the rider.
            routeData.Insert(riderPositionIndex + 1, new RouteGraphPainter.RouteDrawData
                {
                    X = riderPosition.x,
                    Y = riderPosition.y,
                    Color = colorRight
                });
            
            // The same point list feeds both the filled mesh and the line, so the two stay
            // aligned.
            RouteGraphPainter.DrawRouteMesh(mgc, routeData, 0.42f);
            RouteGraphPainter.DrawRouteLine(mgc, routeData, GraphLineThickness);
            
            // The marker styles are set in a scheduled callback, not during mesh generation; the
            // tail runs from the rider point down to the bottom of the graph content.
            graph.schedule.Execute(() =>
            {
                playerPositionMarker.style.top = riderPosition.y;
                playerPositionMarker.style.left = riderPosition.x;
                playerPositionTail.style.height = graph.contentRect.height - riderPosition.y;
            });
        }
    }
}
