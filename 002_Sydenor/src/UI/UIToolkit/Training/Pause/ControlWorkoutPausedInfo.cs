/*
 * Fills the workout pause screen: the title, one of two stats panels chosen by the view model's
 * subtype, and a career box with level badges and XP progress. The constructors look up named
 * elements under the template root, and SetData later writes into them.
 * PowerControlWorkoutAchievedBoxes formats distance, moving time, earned XP and energy into
 * separate value and unit labels.
 */
using System;
using Sydenor.Backend.Training.Menu.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.UIToolkit.Common.Elements.Career;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;
using static Sydenor.Backend.Translation.I18n;

namespace Sydenor.UI.UIToolkit.Training.Pause
{
    public class ControlWorkoutPausedInfo : UitkTemplateScript
    {
        private readonly Label title;
        private readonly PowerControlWorkoutAchievedBoxes powerControlWorkoutAchievedBoxes;
        private readonly SlopeControlWorkoutAchievedBoxes slopeControlWorkoutAchievedBoxes;
        private readonly Label remainingXp;
        private readonly ProgressBar xpProgress;
        private readonly LevelBadge currentLevelBadge;
        private readonly LevelBadge nextLevelBadge;
        
        public void SetData(TrainingPausedStatsViewModel data)
        {
            // A null model leaves everything as it was.
            if (data == null)
                return;

            // ToUpper uses the current culture's casing rules.
            title.text = data.TrainingTitle.ToUpper();
            
            // Exactly one stats panel is shown and the other is hidden; any other subtype throws,
            // after the title has already been updated.
            switch (data)
            {
                case PowerControlWorkoutTrainingPausedStatsViewModel p:
                    powerControlWorkoutAchievedBoxes.SetData(p);
                    powerControlWorkoutAchievedBoxes.SetDisplay(true);
                    slopeControlWorkoutAchievedBoxes.SetDisplay(false);
                    break;
                case SlopeControlWorkoutTrainingPausedStatsViewModel s:
                    slopeControlWorkoutAchievedBoxes.SetData(s);
                    slopeControlWorkoutAchievedBoxes.SetDisplay(true);
                    powerControlWorkoutAchievedBoxes.SetDisplay(false);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(data), data, "Unsupported workout type");
            }

            var careerSnapshot = data.CareerSnapshot;
            // An invalid snapshot leaves the career box as the previous call left it.
            if (!careerSnapshot.Invalid)
            {
                // At the last level there is no next level to progress to, so the next badge and
                // the bar are hidden and the localized legend text is shown.
                if (careerSnapshot.IsInLastLevel) // player is in last level
                {
                    nextLevelBadge.SetDisplay(false);
                    xpProgress.SetDisplay(false);
                    remainingXp.text = Get("PauseScreenYouAreLegendLabel");
                } 
                else 
                {
                    nextLevelBadge.visible = true;
                    nextLevelBadge.SetLevel(careerSnapshot.NextLevel);
                    // The double cast makes the ratio below a floating-point division. Example:
                    // current level starts at 1000, next at 1500, overall 1200 gives 200 / 500 =
                    // 0.4, so the bar is set to 40 and 300 XP remain.
                    var currentXpInCurrentLevel = (double)careerSnapshot.ExperienceOverall - careerSnapshot.CurrentLevel.Experience;
                    var currentLevelXp = careerSnapshot.NextLevel.Experience - careerSnapshot.CurrentLevel.Experience;
                    var currentProgressInCurrentLevel = currentXpInCurrentLevel / currentLevelXp;
                    var xpToNextLevel = careerSnapshot.NextLevel.Experience - careerSnapshot.ExperienceOverall;
                    // The remaining amount is passed as a format argument to the localized string.
                    remainingXp.text = Get("PauseScreenRemainingExperience", xpToNextLevel);
                    // SetValueWithoutNotify updates the bar without raising change events.
                    xpProgress.SetValueWithoutNotify((float) currentProgressInCurrentLevel * 100);
                }
                
                // The current level badge is updated in both branches.
                currentLevelBadge.SetLevel(careerSnapshot.CurrentLevel);
            }
        }
        
        public ControlWorkoutPausedInfo(VisualElement root) : base(root)
        {
            // Element names must match the template; the title label sits inside MainBox.
            title = root.AssertQ("MainBox").AssertQ<Label>("ActivityNameLabel");
            powerControlWorkoutAchievedBoxes = new PowerControlWorkoutAchievedBoxes(root.AssertQ("PowerControlWorkoutAchievedBoxes"));
            slopeControlWorkoutAchievedBoxes = new SlopeControlWorkoutAchievedBoxes(root.AssertQ("SlopeControlWorkoutAchievedBoxes"));
            
            var careerBox = root.AssertQ("CareerBox");
            remainingXp = careerBox.AssertQ<Label>("RemainingXp");
            xpProgress = careerBox.AssertQ<ProgressBar>("LevelProgressBar");
            // The badge named PreviousLevelBadge shows the player's current level.
            currentLevelBadge = careerBox.AssertQ<LevelBadge>("PreviousLevelBadge");
            nextLevelBadge = careerBox.AssertQ<LevelBadge>("NextLevelBadge");
        }
    }

    /// <summary>
    /// Writes power control workout stats into the distance, energy, time and XP boxes under
    /// AchievedBoxes.
    /// </summary>
    public class PowerControlWorkoutAchievedBoxes : UitkTemplateScript
    {
        private readonly Label distanceDoneValue;
        private readonly Label distanceDoneUnit;
        private readonly Label movingTime;
        private readonly Label xpEarned;
        private readonly Label energyDoneValue;
        private readonly Label energyDoneUnit;

        public void SetData(PowerControlWorkoutTrainingPausedStatsViewModel data)
        {
            if (data == null)
                return;
            
            // Index 0 holds the number and index 1 the unit, so each part goes to its own label;
            // the same split is used for energy below.
            var distancePartialDistanceData = Units.FormatDistanceParts(data.RiderCurrentPosition, UnitSystem);
            distanceDoneValue.text = distancePartialDistanceData[0];
            distanceDoneUnit.text = distancePartialDistanceData[1];
            // Seconds are rendered as two-digit hours, minutes and seconds, e.g. 3725 gives
            // 01:02:05.
            movingTime.text = TimeSpan.FromSeconds(data.MovingTimeInSeconds)
                .ToString(@"hh\:mm\:ss");
            // The "0" format rounds to a whole number, e.g. 12.6 becomes "+13".
            xpEarned.text = $"+{data.EarnedExperience:0}";
            var energyPartialData = Units.FormatCaloriesParts(data.RiderBurnedKCal);
            energyDoneValue.text = energyPartialData[0];
            energyDoneUnit.text = energyPartialData[1];
        }
        
        public PowerControlWorkoutAchievedBoxes(VisualElement root) : base(root)
        {
            var achievedBoxes = root.AssertQ("AchievedBoxes");
            
            // Each box is found by name and holds child labels named ValueLabel and, for distance
            // and energy, UnitLabel.
            distanceDoneValue = achievedBoxes.AssertQ("DistanceBox").AssertQ<Label>("ValueLabel");
            distanceDoneUnit = achievedBoxes.AssertQ("DistanceBox").AssertQ<Label>("UnitLabel");
            energyDoneValue = achievedBoxes.AssertQ("EnergyBox").AssertQ<Label>("ValueLabel");
            energyDoneUnit = achievedBoxes.AssertQ("EnergyBox").AssertQ<Label>("UnitLabel");
            movingTime = achievedBoxes.AssertQ("TimeBox").AssertQ<Label>("ValueLabel");
            xpEarned = achievedBoxes.AssertQ("XpBox").AssertQ<Label>("ValueLabel");
        }
    }
}
