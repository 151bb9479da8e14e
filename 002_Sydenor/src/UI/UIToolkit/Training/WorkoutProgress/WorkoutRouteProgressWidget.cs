/*
 * Shows completed and remaining distance and climb for a workout ridden on a route, and draws the
 * route's elevation profile coloured by workout interval zones. Init stores the workout and route,
 * sets the starting labels and registers SparseUpdate every 100 ms. SetTraining, for distance
 * workouts only, captures the main rider's FTP and weight and builds geometrySamples, which
 * DrawRouteProfile maps into the canvas whenever it repaints. Init has to run before SetTraining,
 * because PrepareRenderData and the drawing read the stored workout and route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Workout;
using Sydenor.Backend.Workout.Model;
using PeldaRia.Maths;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Common.Graph;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.WorkoutProgress
{
    public class WorkoutRouteProgressWidget : UitkTemplateScript, ITrainingScreenWidget
    {
        private const float GraphLineThickness = 8;
        
        private WorkoutDetail workout;
        private RouteDetail route;
        private IRouteRider mainRider;
        /// <summary>
        /// Horizontal is the fraction 0..1 along the route and Elevation is the sample height;
        /// interval boundary points are inserted with white.
        /// </summary>
        private List<(float Horizontal, float Elevation, Color Color)> geometrySamples;

        private float ftp;
        private float weight;

        private readonly VisualElement background;

        private readonly Label distanceCompleteLabel;
        private readonly Label distanceLeftLabel;
        private readonly Label climbCompleteLabel;
        private readonly Label climbLeftLabel;

        private WorkoutTraining training;
        
        public WorkoutRouteProgressWidget(VisualElement root) : base(root)
        {
            background = root.AssertQ("RouteCanvas");
            var infoColumn = root.AssertQ("ProgressInfo");
            distanceCompleteLabel = infoColumn.AssertQ<Label>("DistanceCompleteLabel");
            distanceLeftLabel = infoColumn.AssertQ<Label>("DistanceLeftLabel");
            climbCompleteLabel = infoColumn.AssertQ<Label>("ClimbCompleteLabel");
            climbLeftLabel = infoColumn.AssertQ<Label>("ClimbLeftLabel");

            // Registered once, so the profile is redrawn every time the canvas repaints.
            background.generateVisualContent += DrawRouteProfile;
        }

        public void Init(WorkoutDetail workoutToSet, RouteDetail routeToSet)
        {
            workout = workoutToSet;
            route = routeToSet;

            distanceCompleteLabel.text = Units.FormatDistance(0d, UnitSystem);
            distanceLeftLabel.text = Units.FormatDistance(route.RouteOverview.DistanceMeters, UnitSystem);
            climbCompleteLabel.text = Units.FormatClimb(0d, UnitSystem);
            climbLeftLabel.text = Units.FormatClimb(route.RouteOverview.AscendedMeters, UnitSystem);

            // The labels refresh every 100 ms rather than every frame.
            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromMilliseconds(100));
        }

        public void SetTraining(WorkoutTraining newTraining)
        {
            training = newTraining;
            // The training is stored in every case, but only a distance workout sets mainRider and
            // builds samples; otherwise SparseUpdate and DrawRouteProfile return early.
            if(newTraining is not { IsDistanceWorkout: true })
                return;
            mainRider = newTraining.MainRider;
            ftp = (float) mainRider.Ftp;
            weight = (float) mainRider.Weight;
            
            PrepareRenderData();
            
            // Requests a new generateVisualContent pass so the freshly prepared samples get drawn.
            background.MarkDirtyRepaint();
        }

        private void SparseUpdate()
        {
            if (mainRider is null)
                return;

            var distanceComplete = (float) mainRider.RouteDistance;
            // Climb is looked up on the rider's route at the completed distance; the remaining
            // values are the overview totals minus the completed ones.
            var climbComplete = mainRider.Route.GetClimb(distanceComplete);
            distanceCompleteLabel.text = Units.FormatDistance(distanceComplete, UnitSystem);
            distanceLeftLabel.text = Units.FormatDistance(route.RouteOverview.DistanceMeters - distanceComplete, UnitSystem);
            climbCompleteLabel.text = Units.FormatClimb(climbComplete, UnitSystem);
            climbLeftLabel.text = Units.FormatClimb(route.RouteOverview.AscendedMeters - climbComplete, UnitSystem);
        }
        
        private void DrawRouteProfile(MeshGenerationContext mgc)
        {
            // Nothing is drawn without a training, prepared samples, a displayed root, or at least
            // one interval.
            if (training == default
                || geometrySamples == null
                || !Root.GetDisplay()
                || workout?.Intervals is not { Count: >= 1 })
                return;

            var rect = mgc.visualElement.contentRect;

            var totalRouteDistance = (float) route.RouteOverview.DistanceMeters;

            // The mapping gives the elevation range (yMin and height) used for vertical scaling;
            // Rect.zero means no usable mapping, so drawing stops.
            var mapping = RouteGraphPainter.GetRouteCanvasMapping(
                route.Geometry,
                totalRouteDistance,
                rect,
                4f,
                48f); 

            if (mapping == Rect.zero)
                return;
            
            // Elevation is normalized by the mapping and flipped, because UI y grows downward,
            // with a 4 px inset. Example: height 100 puts normalized 0 at y 96 and normalized 1 at
            // y 0.
            var yPositions =
                geometrySamples.Select(x => (x.Elevation - mapping.yMin) / mapping.height)
                    .Select(x => (rect.height - x * (rect.height - 4f)) - 4f)
                    .ToArray();
            
            // Example: Horizontal 0.5 on a 300 px wide canvas gives x 150.
            var xPositions = geometrySamples
                .Select(x => x.Horizontal * rect.width)
                .ToArray();
            
            var meshData = geometrySamples
                .Select((x, i) => new RouteGraphPainter.RouteDrawData
                {
                    X = xPositions[i],
                    Y = yPositions[i],
                    Color = x.Color
                })
                .ToList();
            // The filled mesh is drawn first so the line sits on top of it.
            RouteGraphPainter.DrawRouteMesh(mgc, meshData, 0.42f);
            RouteGraphPainter.DrawRouteLine(mgc, meshData, GraphLineThickness);
        }
        
        private void PrepareRenderData()
        {
            // Each interval's share of the workout duration and its zone colour drive the
            // colouring below.
            var rgbList = PrepareWorkoutRenderData(workout, ftp, weight);

            var geometry = route.Geometry;
            var geometryData = RouteGraphPainter
                .PrepareRouteProfileSamples(geometry, null, 277, 10);
            
            // Dividing by Count - 1 puts the first sample at 0 and the last at 1, e.g. 278 samples
            // give i / 277.
            var sampleCount = geometryData.Count - 1f;
            geometrySamples = geometryData
                .Select((x, i) => (i / sampleCount, x.heightValue, Color.white)).ToList();

            // sum is the cumulative duration fraction up to the end of interval i, compared
            // directly with the route fraction of each sample. Samples up to sum take the
            // interval's colour, and the last interval colours all remaining samples. Example:
            // fractions 0.25 and 0.75 with samples every 0.1 colour 0, 0.1 and 0.2 first, then
            // stop at 0.3.
            var sum = 0f;
            var idx = 0;
            for(int i = 0; i < rgbList.Length; i++)
            {
                var (duration, _, avgColor) = rgbList[i];
                sum += duration;
                //set colors
                for (; idx < geometrySamples.Count; idx++)
                {
                    var sample = geometrySamples[idx];
                    if (sample.Horizontal > sum && i < rgbList.Length - 1) 
                        break;
                    geometrySamples[idx] = (sample.Horizontal, sample.Elevation, avgColor);
                }

                // Once every sample is coloured there is no following sample to place a boundary
                // point before.
                if (idx >= geometrySamples.Count)
                    continue;
                //set separator position
                var elev = VTMath.Lerp(geometrySamples[idx - 1].Horizontal, geometrySamples[idx - 1].Elevation,
                                       geometrySamples[idx].Horizontal, geometrySamples[idx].Elevation, sum);
                var sep = (sum, elev, Color.white);
                // The point is inserted at idx, so the next interval's pass starts on it and
                // recolours it, making the colour change fall exactly at the boundary.
                geometrySamples.Insert(idx, sep);
            }
        }

        private static (float Duration, float Watt, Color Color)[] PrepareWorkoutRenderData(WorkoutDetail workout, float ftp, float weight)
        {
            return workout.Intervals
                .Select(x =>
                {
                    // Each interval's duration becomes a fraction of the whole workout; the
                    // fractions add up to 1 when the intervals fill the workout.
                    var intervalDuration = x.Duration / workout.Duration;
                    var intervalValue =
                        (float) x.PrimaryType.ConvertWorkoutUnitsToWatts(x.PrimaryValue, weight, ftp);
                    // The colour is taken from the FTP zone that the interval's primary value
                    // falls into.
                    var intervalColor = FtpZoneInfo.GetSegmentZone(x.PrimaryValue, ftp, weight, x.PrimaryType).Color;
                    
                    return (intervalDuration, intervalValue, intervalColor);
                })
                .ToArray();
        }
    }
}
