/*
 * Fills labels for distance, climb, moving time and earned experience from a paused-workout stats
 * model. The constructor finds each label by name under the "AchievedBoxes" element with AssertQ.
 * SetData then writes formatted text into those labels, using UnitSystem for distance and climb.
 */
using System;
using Sydenor.Backend.Training.Menu.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Pause
{
    public class SlopeControlWorkoutAchievedBoxes : UitkTemplateScript
    {
        private readonly Label distanceDoneValue;
        private readonly Label distanceDoneUnit;
        private readonly Label movingTime;
        private readonly Label xpEarned;
        private readonly Label climbDoneValue;
        private readonly Label climbDoneUnit;

        public void SetData(SlopeControlWorkoutTrainingPausedStatsViewModel data)
        {
            // Null data leaves every label unchanged.
            if (data == null)
            {
                return;
            }

            // The formatter returns the value at index 0 and the unit at index 1, and each goes
            // into its own label.
            var distanceParts = data.RiderCurrentPosition.FormatDistanceParts(UnitSystem);
            distanceDoneValue.text = distanceParts[0];
            distanceDoneUnit.text = distanceParts[1];

            // For example, 3725 seconds gives "01:02:05". The hh field holds only the hours part
            // of the TimeSpan, which is below 24.
            movingTime.text = TimeSpan.FromSeconds(data.MovingTimeInSeconds).ToString("hh\\:mm\\:ss");
            // The "0" format rounds to a whole number, so 12.6 is shown as "+13".
            xpEarned.text = $"+{data.EarnedExperience:0}";

            var climbParts = Units.FormatClimbParts(data.RiderClimb, UnitSystem);
            climbDoneValue.text = climbParts[0];
            climbDoneUnit.text = climbParts[1];
        }

        /// <summary>
        /// Each box uses the same child names such as "ValueLabel", so every lookup is scoped to
        /// its own box element.
        /// </summary>
        public SlopeControlWorkoutAchievedBoxes(VisualElement root) : base(root)
        {
            var achievedBoxes = root.AssertQ("AchievedBoxes");

            var distanceBox = achievedBoxes.AssertQ("DistanceBox");
            distanceDoneValue = distanceBox.AssertQ<Label>("ValueLabel");
            distanceDoneUnit = distanceBox.AssertQ<Label>("UnitLabel");

            var climbBox = achievedBoxes.AssertQ("ClimbBox");
            climbDoneValue = climbBox.AssertQ<Label>("ValueLabel");
            climbDoneUnit = climbBox.AssertQ<Label>("UnitLabel");

            var timeBox = achievedBoxes.AssertQ("TimeBox");
            movingTime = timeBox.AssertQ<Label>("ValueLabel");

            var xpBox = achievedBoxes.AssertQ("XpBox");
            xpEarned = xpBox.AssertQ<Label>("ValueLabel");
        }
    }
}
