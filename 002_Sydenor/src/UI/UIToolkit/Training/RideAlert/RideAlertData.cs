/*
 * Holds the texts and image source for one ride screen alert, built by one of two factory methods.
 * AchievementComplete fills it from a finished achievement, with the title as secondary text and
 * the badge URL. LevelReached fills it from a reached career level, with the level title and the
 * level view model. Each factory leaves the other's field (LevelData or Url) at its default.
 */
using Sydenor.Backend.Achievement;
using Sydenor.Backend.Career.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.UIToolkit.Training.RideAlert
{
    public struct RideAlertData
    {
        /// <summary>
        /// The primary line is split into a left and a right part, and each factory reads the two
        /// parts from their own translation keys.
        /// </summary>
        public string PrimaryTextLeft;

        public string PrimaryTextRight;

        public string SecondaryText;

        public CareerLevelViewModel LevelData;

        public string Url;

        public static RideAlertData AchievementComplete(CareerAchievementData achievementData) =>
            new()
            {
                PrimaryTextLeft = I18n.Get("RideScreenAlertAchievementText1"),
                PrimaryTextRight = I18n.Get("RideScreenAlertAchievementText2"),
                SecondaryText = achievementData.Title,
                Url = achievementData.Badge.Url
            };

        public static RideAlertData LevelReached(CareerLevelViewModel levelData) =>
            new()
            {
                PrimaryTextLeft = I18n.Get("RideScreenAlertLevelText1"),
                PrimaryTextRight = I18n.Get("RideScreenAlertLevelText2"),
                SecondaryText = levelData.Title,
                LevelData = levelData
            };
    }
}
