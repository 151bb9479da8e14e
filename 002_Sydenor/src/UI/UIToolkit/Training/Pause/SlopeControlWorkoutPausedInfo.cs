/*
 * Fills the pause-screen summary for a slope-controlled workout: distance, climb and moving time,
 * plus a nested career box built on the CareerBox child. All labels are looked up once in the
 * constructor. SetData ignores a null model and leaves the earlier values on screen. Otherwise it
 * writes each measurement as separate value and unit labels and hands the earned experience and
 * the career snapshot to the career box.
 */
using Sydenor.Backend.Training.Menu.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Pause
{
    public class SlopeControlWorkoutPausedInfo : UitkTemplateScript
    {
        private readonly Label distanceDoneValue;
        private readonly Label distanceDoneUnit;
        private readonly Label climbDoneValue;
        private readonly Label climbDoneUnit;
        private readonly Label movingTime;

        private readonly PauseInfoCareerBox careerBox;

        /// <summary>
        /// The template must contain the AchievedBoxes children and the CareerBox element named
        /// here; each lookup goes through AssertQ.
        /// </summary>
        public SlopeControlWorkoutPausedInfo(VisualElement root) : base(root)
        {
            var achievedBoxes = root.AssertQ("AchievedBoxes");
            distanceDoneValue = achievedBoxes.AssertQ("DistanceBox").AssertQ<Label>("ValueLabel");
            distanceDoneUnit = achievedBoxes.AssertQ("DistanceBox").AssertQ<Label>("UnitLabel");
            
            movingTime = achievedBoxes.AssertQ("TimeBox").AssertQ<Label>("ValueLabel");
            
            climbDoneValue = achievedBoxes.AssertQ("ClimbBox").AssertQ<Label>("ValueLabel");
            climbDoneUnit = achievedBoxes.AssertQ("ClimbBox").AssertQ<Label>("UnitLabel");
            
            careerBox = new PauseInfoCareerBox(root.AssertQ("CareerBox"));
        }

        public void SetData(SlopeControlWorkoutTrainingPausedStatsViewModel data)
        {
            if (data == null)
            {
                return;
            }
            
            // Element 0 is the number and element 1 the unit; distance is taken from the rider's
            // current position.
            var distanceParts = Units.FormatDistanceParts(data.RiderCurrentPosition, UnitSystem);
            distanceDoneValue.text = distanceParts[0];
            distanceDoneUnit.text = distanceParts[1];
            
            // Climb is formatted with the same unit system as distance, so both boxes use matching
            // units.
            var climbParts = Units.FormatClimbParts(data.RiderClimb, UnitSystem);
            climbDoneValue.text = climbParts[0];
            climbDoneUnit.text = climbParts[1];

            movingTime.text = TimeFormatter.Format(data.MovingTimeInSeconds, TimeFormat.Style1);

            // The career box hides itself when the snapshot is marked invalid, but it updates its
            // gained-experience text first.
            careerBox.Set(data.EarnedExperience, data.CareerSnapshot);
        }
    }
}
