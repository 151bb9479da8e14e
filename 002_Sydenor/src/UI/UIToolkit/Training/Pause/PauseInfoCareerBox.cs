/*
 * Fills the career panel on the pause screen: the gained-experience text, the next-level badge,
 * the progress bar and the remaining-experience text. Set hides the whole panel when the snapshot
 * is marked invalid. It treats the last level as its own case, with the current level on the badge
 * and a full bar; otherwise it shows progress within the current level.
 */
using Sydenor.Backend.Training.Menu.Model;
using Sydenor.Backend.Translation;
using Sydenor.UI.UIToolkit.Common.Elements.Career;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Pause
{
    public class PauseInfoCareerBox : UitkTemplateScript
    {
        private readonly Label xpGained;
        private readonly Label xpRemaining;
        private readonly ProgressBar xpProgress;
        private readonly LevelBadge nextLevelBadge;

        public PauseInfoCareerBox(VisualElement root) : base(root)
        {
            xpGained = root.AssertQ("ExperienceGained").AssertQ<Label>("Value");
            xpRemaining = root.AssertQ<Label>("RemainingXp");
            xpProgress = root.AssertQ<ProgressBar>("LevelProgressBar");
            nextLevelBadge = root.AssertQ<LevelBadge>("NextLevelBadge");
        }

        public void Set(int experienceGained, TrainingPausedStatsCareerViewModel careerSnapshot)
        {
            // Written before the validity check, so this label is updated even when the panel is
            // then hidden.
            xpGained.text = $"+{experienceGained:0}";
            if (careerSnapshot.Invalid)
            {
                SetDisplay(false);
                return;
            }
            
            SetDisplay(true);
            
            // The last level has no next level to measure against, so the badge shows the current
            // level, the bar is pinned full and a fixed translated text replaces the remaining
            // amount.
            if (careerSnapshot.IsInLastLevel)
            {
                nextLevelBadge.SetLevel(careerSnapshot.CurrentLevel);
                
                xpProgress.value = 1;
                xpRemaining.text = I18n.Get("PauseScreenYouAreLegendLabel");
                return;
            }
            
            nextLevelBadge.SetLevel(careerSnapshot.NextLevel);

            // Progress counts only experience within the current level. For example, with the
            // current level at 1000, the next at 1500 and 1200 overall, the bar shows 200/500 =
            // 0.4 and 300 remains.
            double experienceProgress = careerSnapshot.ExperienceOverall - careerSnapshot.CurrentLevel.Experience;
            double currentLevelSize = careerSnapshot.NextLevel.Experience - careerSnapshot.CurrentLevel.Experience;
            var experienceBarProgress = experienceProgress / currentLevelSize;
            var experienceToNextLevel = careerSnapshot.NextLevel.Experience - careerSnapshot.ExperienceOverall;

            xpRemaining.text = I18n.Get("PauseScreenRemainingExperience", experienceToNextLevel);
            // This path sets the bar without firing change notifications, while the last-level
            // branch assigns value directly.
            xpProgress.SetValueWithoutNotify((float) experienceBarProgress);
        }
    }
}
