/*
 * Keeps the status-bar level progress display in sync with career data: on Start it reads the
 * career info once from CareerManager, and afterwards each CareerInfoRefreshedMessage carrying
 * non-null info triggers the same update. UpdateProgress takes the current and next level from
 * CareerManager but the overall experience from the info it is given, fills LevelProgressView,
 * then publishes LevelProgressViewRefreshedMessage.
 */
using PeldaRia.UI.Controller;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Levels;

namespace Sydenor.UI.StatusBar
{
    /// <summary>
    /// Controls the level progress in the status bar
    /// </summary>
    public class LevelProgressViewController :
        ViewController,
        Caliburn.Micro.IHandle<CareerInfoRefreshedMessage>
    {
        private LevelProgressView view;
        private CareerManager careerManager;

        protected override void Awake()
        {
            base.Awake();
            careerManager = Caliburn.Micro.IoC.Get<CareerManager>();
            view = GetComponent<LevelProgressView>();
        }

        protected override void Start()
        {
            base.Start();
            UpdateProgress(careerManager.GetCareerInfo());
        }

        void Caliburn.Micro.IHandle<CareerInfoRefreshedMessage>.Handle(CareerInfoRefreshedMessage message)
        {
            // Messages can still arrive after the component is destroyed, so the view is not
            // touched then.
            if (IsDestroyed)
            {
                return;
            }

            if (message.careerInfo != null)
            {
                UpdateProgress(message.careerInfo);
            }
        }

        /// <summary>
        /// Fills <see cref="LevelProgressView"/> and notifies the messenger that it was refreshed
        /// </summary>
        /// <param name="careerInfo">Career info with the overall experience</param>
        private void UpdateProgress(CareerInfoData careerInfo)
        {
            CareerLevelData currentLevel = careerManager.GetCurrentLevel();
            // Without a current level nothing is shown and no refreshed message is published.
            if (currentLevel == null)
            {
                return;
            }

            CareerLevelData nextLevel = careerManager.GetNextLevel();
            if (nextLevel == null)
            {
                // At the last level there is nothing to reach, so remaining experience and share
                // are passed as null.
                view.Set(currentLevel, null, null);
            }
            else
            {
                int requiredExperience = nextLevel.Experience - careerInfo.ExperienceOverall;
                // Casting the numerator to float keeps the division fractional; e.g. levels at
                // 1000 and 1500 with 1200 overall give required 300 and share 200 / 500 = 0.4.
                float experienceShare = (float)(careerInfo.ExperienceOverall - currentLevel.Experience) / (nextLevel.Experience - currentLevel.Experience);
                view.Set(currentLevel, requiredExperience, experienceShare);
            }

            messenger.PublishOnCurrentThread(new LevelProgressViewRefreshedMessage());
        }
    }

    public class LevelProgressViewRefreshedMessage
    {
    }
}
