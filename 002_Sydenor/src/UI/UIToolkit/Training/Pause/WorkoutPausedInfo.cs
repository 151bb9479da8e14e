/*
 * Fills the workout pause panel from a paused-stats view model and draws the workout profile graph
 * with a marker for the rider's position. SetData writes the title, energy, moving time, average
 * power and career box, stores the model and marks the graph dirty. The graph's
 * generateVisualContent callback then draws the profile from the stored model. It maps the rider's
 * position to a point in the graph and places the marker and its tail there in a scheduled
 * callback.
 */
using Sydenor.Backend.Training.Menu.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Pause
{
    public class WorkoutPausedInfo : UitkTemplateScript
    {
        private readonly Label title;
        private readonly VisualElement graph;

        private readonly Label energyDoneValue;
        private readonly Label energyDoneUnit;
        private readonly Label movingTime;
        private readonly Label avgPowerValue;
        private readonly Label avgPowerUnit;
        private readonly PauseInfoCareerBox careerBox;
        private readonly VisualElement playerPositionMarker;
        private readonly VisualElement playerPositionTail;

        private WorkoutTrainingPausedStatsViewModel viewModel;

        public WorkoutPausedInfo(UnityEngine.UIElements.VisualElement root) : base(root)
        {
            title = root.AssertQ<Label>("ActivityNameLabel");
            graph = root.AssertQ("ProfileBox");

            playerPositionMarker = graph.AssertQ("PlayerPosition");
            playerPositionTail = playerPositionMarker.AssertQ("Tail");

            var statsBox = root.AssertQ("AchievedBoxes");
            movingTime = statsBox.AssertQ("TimeBox").AssertQ<Label>("ValueLabel");

            energyDoneValue = statsBox.AssertQ("EnergyBox").AssertQ<Label>("ValueLabel");
            energyDoneUnit = statsBox.AssertQ("EnergyBox").AssertQ<Label>("UnitLabel");

            avgPowerValue = statsBox.AssertQ("PowerBox").AssertQ<Label>("ValueLabel");
            avgPowerUnit = statsBox.AssertQ("PowerBox").AssertQ<Label>("UnitLabel");

            careerBox = new PauseInfoCareerBox(root.AssertQ("CareerBox"));

            // The profile is drawn on each repaint of the graph element, not directly from
            // SetData.
            graph.generateVisualContent += DrawWorkoutProfile;
        }

        public void SetData(WorkoutTrainingPausedStatsViewModel data)
        {
            if(data == null)
            {
                return;
            }

            // The model is kept because the drawing callback runs later, on the next repaint, and
            // reads it there.
            viewModel = data;

            title.text = data.TrainingTitle.ToUpper();

            // Energy and power formatting return the number at index 0 and the unit at index 1,
            // which go to separate labels.
            var energyDone = Units.FormatCaloriesParts(data.RiderBurnedKCal);
            energyDoneValue.text = energyDone[0];
            energyDoneUnit.text = energyDone[1];

            movingTime.text = TimeFormatter.Format(data.MovingTimeInSeconds, TimeFormat.Style1);

            var power = Units.FormatPowerParts(viewModel.RiderAvgPower);
            avgPowerValue.text = power[0];
            avgPowerUnit.text = power[1];

            careerBox.Set(data.EarnedExperience, data.CareerSnapshot);

            // Forces a repaint so the profile and marker reflect the new model.
            graph.MarkDirtyRepaint();
        }

        private void DrawWorkoutProfile(MeshGenerationContext mgc)
        {
            if (viewModel == null)
            {
                return;
            }

            var ftp = viewModel.RiderFtp;
            var weight = viewModel.RiderWeight;

            // With no intervals there is no profile to draw and no mapping for the marker, so
            // nothing is drawn.
            if (viewModel.Workout.Intervals == null || viewModel.Workout.Intervals.Count < 1)
            {
                return;
            }

            var rect = mgc.visualElement.contentRect;
            // float.IsNormal rejects zero, NaN, infinity and subnormal sizes, and anything under
            // 10 units wide or tall is also skipped until layout gives a usable rect.
            if (!(float.IsNormal(rect.width) && rect.width >= 10 && float.IsNormal(rect.height) && rect.height >= 10))
            {
                return;
            }

            // The painter draws the profile and returns a mapper from a workout position to a
            // point in the graph's content space, scaled by the rider's weight and FTP.
            var mapper = UIToolkit.Common.Graph.WorkoutGraphPainter.DrawWorkoutProfile(mgc, viewModel.Workout, (float)weight, (float)ftp);

            var riderPos = mapper((float)viewModel.RiderCurrentPosition);

            // Marker styles are set in a scheduled callback instead of during mesh generation, and
            // the coordinates are truncated to whole units.
            graph.schedule.Execute(() =>
            {
                playerPositionMarker.style.left = (int)riderPos.x;
                playerPositionMarker.style.top = (int)riderPos.y;
                // The tail runs from the marker down to the graph's bottom edge, so with a graph
                // 200 high and a marker at y 150 the tail is 50 high.
                playerPositionTail.style.height = graph.contentRect.height - riderPos.y;
            });
        }
    }
}
