/*
 * Drives the career widget of the status bar: it reads the current level, the next level and the
 * overall experience from the CareerManager. It shows the level on both the preferred and the
 * compact badge, and fills an experience box with the remaining points and a progress bar. These
 * values are computed in the constructor and again whenever a CareerInfoRefreshedMessage with
 * career info arrives. Clicking the background opens the career screen.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Career.Model;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.UIToolkit.Common.Elements.Career;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Common.Elements.Dashboard.Status
{
    public class StatusBarCareer : StatusBarItem,
        IHandle<CareerInfoRefreshedMessage>
    {
        private readonly CareerManager careerManager;
        private readonly LevelBadge levelBadge;
        private readonly LevelBadge levelBadgeCompact;
        private readonly VisualElement xpBox;
        private readonly Label remainingLabel;
        private readonly ProgressBar levelProgress;

        public StatusBarCareer(VisualElement root) : base(root)
        {
            careerManager = IoC.Get<CareerManager>();
            levelBadge = root.AssertQ("Preferred").AssertQ<LevelBadge>("LevelBadge");
            levelBadgeCompact = root.AssertQ("Compact").AssertQ<LevelBadge>("LevelBadge");
            xpBox = root.AssertQ("XpBox");
            remainingLabel = xpBox.AssertQ<Label>("Label");
            levelProgress = xpBox.AssertQ<ProgressBar>("LevelProgressBar");
            
            VisualElement background = root.AssertQ("Background");
            background.Clicked(() => UI.Common.ScreenSystem.Screens.NavigateTo(new BasicScreenAddress(ScreenType.Career)));
            
            NavigableElements = new List<VisualElement> { background };
            background.DeactivateChildrenPicking();
            UpdateProgress();
        }

        private void Set(CareerLevelViewModel levelData, int? pointsToNextLevel = null, float? progress = null)
        {
            levelBadge.SetLevel(levelData);
            levelBadgeCompact.SetLevel(levelData);
            // Both values are needed to show progress; when there is no next level, neither is
            // passed, and the whole experience box is hidden.
            var hasProgress = pointsToNextLevel.HasValue && progress.HasValue;
            xpBox.SetDisplay(hasProgress);
            if (hasProgress)
            {
                // progress is a fraction from 0 to 1, scaled here to the bar's value, so 0.4
                // becomes 40.
                levelProgress.value = progress.Value * 100;
                remainingLabel.text = I18n.Get("LevelProgressViewRemainingXPLabel", pointsToNextLevel);
            }
        }

        private void UpdateProgress()
        {
            CareerLevelViewModel levelVm = careerManager.GetCurrentLevelViewModel();
            CareerInfoData careerInfo = careerManager.GetCareerInfo();

            CareerLevelData nextLevel = careerManager.GetNextLevel();
            if (nextLevel == null)
            {
                Set(levelVm);
                return;
            }

            var toNextLevel = nextLevel.Experience - careerInfo.ExperienceOverall;
            // Progress is measured within the current level, not from zero. With the current level
            // at 1000, the next at 1500 and 1200 earned, toNextLevel is 300 and progress is 200 /
            // 500 = 0.4.
            var progress = (careerInfo.ExperienceOverall - levelVm.Experience) / (float)(nextLevel.Experience - levelVm.Experience);
            Set(levelVm, toNextLevel, progress);
        }

        void IHandle<CareerInfoRefreshedMessage>.Handle(CareerInfoRefreshedMessage message)
        {
            // The message contents are not used beyond this check; UpdateProgress reads fresh data
            // from the CareerManager.
            if (message.careerInfo != null)
            {
                UpdateProgress();
            }
        }
    }
}
