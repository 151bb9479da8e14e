/*
 * Shows the career level and the experience gained in the current training, next to a bar showing
 * progress toward the next level. Init stores the career's overall experience as a baseline, finds
 * the current and next level from it and sets the starting fill. SparseUpdate, registered with a
 * one-second interval, adds up and rounds the experience of the session set and redraws only when
 * that rounded gain changes. Two fills are layered: initialProgressFill holds the progress from
 * before the ride and progressFill the progress including the gain. Once the total passes the next
 * level, levels are found again and the initial fill is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Model;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.Training.Customization;
using Sydenor.UI.UIToolkit.Common.Elements.Career;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using Sydenor.UI.UIToolkit.Training.Customization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.Training.Career
{
    public class CareerWidget : UitkTemplateScript, ITrainingScreenWidget, ICustomizableMock
    {
        /// <summary>
        /// Smallest step that progressFill shows beyond the starting fill, so a small gain is still
        /// visible. With 40% before the ride, progressFill is at least 41.85%.
        /// </summary>
        private const float MinimalVisualGain = 0.0185f;

        private readonly LevelBadge levelBadge;
        private readonly VisualElement progressFill;
        private readonly VisualElement initialProgressFill;
        private readonly Label progressInfo;
        private HashSet<CareerTrainingSession> trainingSessions;
        private CareerManager careerManager;
        private float minimalVisualProgress;
        private int initialExperience;
        private int experienceOnLastUpdate;
        private CareerLevelViewModel currentLevel;
        private CareerLevelViewModel nextLevel;
        private bool IsMaxLevel => nextLevel == null;
        /// <summary>
        /// Summed on every read over the set passed to Init, so sessions added to that set later
        /// are counted.
        /// </summary>
        private int RoundedExperience => trainingSessions.Sum(s => s.Experience).RoundExperience();

        public CareerWidget(VisualElement root) : base(root)
        {
            levelBadge = root.AssertQ<LevelBadge>("LevelBadge");
            initialProgressFill = root.AssertQ("InitialProgressFill");
            progressFill = root.AssertQ("ProgressFill");
            progressInfo = root.AssertQ<Label>("ProgressInfo");
            // SparseUpdate returns at once until Init sets careerManager.
            RegisterUpdateFunc(SparseUpdate, TimeSpan.FromSeconds(1));
        }

        public void Init(HashSet<CareerTrainingSession> sessions, CareerManager manager)
        {
            trainingSessions = sessions;
            careerManager = manager;
            progressInfo.text = "+0 XP";
            progressFill.style.width = new StyleLength(new Length(0, LengthUnit.Percent));
            initialExperience = careerManager.GetCareerInfo().ExperienceOverall;
            UpdateLevels(initialExperience);

            if (IsMaxLevel)
            {
                progressFill.SetDisplay(false);
                initialProgressFill.style.width = new StyleLength(new Length(100, LengthUnit.Percent));
            }
            else
            {
                // Example: with the current level at 1000, the next at 2000 and 1250 experience,
                // progress is 0.25 (a 25% fill).
                var progress = (float)(initialExperience - currentLevel.Experience) / (nextLevel.Experience - currentLevel.Experience);
                initialProgressFill.style.width = new StyleLength(new Length(progress * 100, LengthUnit.Percent));
                minimalVisualProgress = progress + MinimalVisualGain;
            }

            SparseUpdate();
        }

        private void SparseUpdate()
        {
            if (careerManager == null)
            {
                return;
            }

            var roundedExperience = RoundedExperience;
            var possibleCurrentExperience = initialExperience + roundedExperience;

            // experienceOnLastUpdate starts at 0, so nothing is redrawn until the rounded gain
            // differs from 0; the "+0 XP" text set in Init covers that time.
            if (roundedExperience == experienceOnLastUpdate)
            {
                return;
            }

            experienceOnLastUpdate = roundedExperience;
            progressInfo.text = $"+{roundedExperience} XP";

            // The comparison is strict, so a total exactly equal to the next level keeps the old
            // level. With no next level, the null-conditional makes it false. After a level-up the
            // old baseline belongs to an earlier level, so the minimum shown is only
            // MinimalVisualGain.
            if (nextLevel?.Experience < possibleCurrentExperience)
            {
                UpdateLevels(possibleCurrentExperience);
                initialProgressFill.SetDisplay(false);
                minimalVisualProgress = MinimalVisualGain;
            }

            if (IsMaxLevel)
            {
                // The bar fills only if the top level was reached during this ride. When the ride
                // started at the top level, progressFill stays hidden from Init.
                if (initialExperience < currentLevel.Experience)
                {
                    progressFill.style.width = new StyleLength(new Length(100, LengthUnit.Percent));
                }

                return;
            }

            if (currentLevel == null)
            {
                return;
            }

            var currentLevelExperience = nextLevel.Experience - currentLevel.Experience;
            // Example: levels at 1000 and 2000 with a total of 1500 give 0.5, and the bar shows
            // the larger of that and minimalVisualProgress.
            var progress = (possibleCurrentExperience - currentLevel.Experience) / (float)currentLevelExperience;
            progressFill.style.width = new StyleLength(new Length(Mathf.Max(progress, minimalVisualProgress) * 100, LengthUnit.Percent));
        }

        private void UpdateLevels(int experience)
        {
            currentLevel = careerManager.GetLevelByExperienceViewModel(experience);
            nextLevel = careerManager.GetNextLevelByExperienceViewModel(experience);
            levelBadge.SetLevel(currentLevel);
        }

        /// <summary>
        /// Preview with fixed values. careerManager stays null here unless Init is called, so
        /// SparseUpdate does nothing.
        /// </summary>
        public void MockInit(RideScreenVariant variant)
        {
            progressInfo.text = "+0 XP";
            progressFill.SetDisplay(false);
            initialProgressFill.style.width = new StyleLength(new Length(25, LengthUnit.Percent));
        }
    }
}
