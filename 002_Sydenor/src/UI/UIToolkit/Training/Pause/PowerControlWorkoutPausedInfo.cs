/*
 * Fills the pause-screen summary for a power-controlled workout: distance, burned energy and
 * moving time, plus a nested career box built on the CareerBox child. SetData ignores a null model
 * and leaves the previous text on screen. Otherwise it splits each formatted measurement into a
 * value part and a unit part for separate labels. It then passes the earned experience and the
 * career snapshot to the career box, which decides on its own whether to show itself.
 */
using Sydenor.Backend.Training.Menu.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using PeldaRia.Utils.Formatters;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Pause
{
    public class PowerControlWorkoutPausedInfo : UitkTemplateScript
    {
        private readonly Label distanceDoneValue;
        private readonly Label distanceDoneUnit;
        private readonly Label energyDoneValue;
        private readonly Label energyDoneUnit;
        private readonly Label movingTime;

        private readonly PauseInfoCareerBox careerBox;

        /// <summary>
        /// Every label is looked up once here through AssertQ and kept in readonly fields, so the
        /// template must contain all of these named children.
        /// </summary>
        public PowerControlWorkoutPausedInfo(VisualElement root) : base(root)
        {
            var achievedBoxes = root.AssertQ("AchievedBoxes");
            distanceDoneValue = achievedBoxes.AssertQ("DistanceBox").AssertQ<Label>("ValueLabel");
            distanceDoneUnit = achievedBoxes.AssertQ("DistanceBox").AssertQ<Label>("UnitLabel");
            
            movingTime = achievedBoxes.AssertQ("TimeBox").AssertQ<Label>("ValueLabel");
            
            energyDoneValue = achievedBoxes.AssertQ("EnergyBox").AssertQ<Label>("ValueLabel");
            energyDoneUnit = achievedBoxes.AssertQ("EnergyBox").AssertQ<Label>("UnitLabel");
            
            careerBox = new PauseInfoCareerBox(root.AssertQ("CareerBox"));
        }

        public void SetData(PowerControlWorkoutTrainingPausedStatsViewModel data)
        {
            if (data == null)
            {
                return;
            }
            
            // Element 0 of the parts is the number and element 1 the unit; distance comes from the
            // rider's current position and uses the unit system exposed by the base class.
            var distanceParts = Units.FormatDistanceParts(data.RiderCurrentPosition, UnitSystem);
            distanceDoneValue.text = distanceParts[0];
            distanceDoneUnit.text = distanceParts[1];
            
            // Energy formatting takes no unit system, unlike distance.
            var energyParts = Units.FormatCaloriesParts(data.RiderBurnedKCal);
            energyDoneValue.text = energyParts[0];
            energyDoneUnit.text = energyParts[1];

            movingTime.text = TimeFormatter.Format(data.MovingTimeInSeconds, TimeFormat.Style1);

            careerBox.Set(data.EarnedExperience, data.CareerSnapshot);
        }
    }
}
