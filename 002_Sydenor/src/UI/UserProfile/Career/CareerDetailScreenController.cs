/*
 * Reads career data from the CareerManager and the URL provider, both resolved through IoC, and
 * pushes it into the sibling career detail screen. Start fills all three sections once. A
 * CareerHistogramRefreshedMessage refreshes only the level and distribution section. The screen
 * awaits RedirectToCareerInfo when the more-info button is clicked.
 */
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.CareerInfo;
using Sydenor.Backend.Career.Histogram;
using Sydenor.Backend.Career.Levels;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Screens;
using System;
using System.Threading.Tasks;
using Sydenor.Backend.Http.UrlProvider.RidersPortal;

namespace Sydenor.UI.UserProfile.Career {

    public class CareerDetailScreenController : AppScreenController, IHandle<CareerHistogramRefreshedMessage> {

        private CareerDetailScreenBase screen;
        private CareerManager careerManager;
        private SydenorUrlProvider urlProvider;

        protected override void Awake() {
            base.Awake();
            screen = GetComponent<CareerDetailScreenBase>();
            careerManager = IoC.Get<CareerManager>();
            urlProvider = IoC.Get<SydenorUrlProvider>();
        }

        protected override void Start() {
            base.Start();
            UpdateCareerData();
            UpdateLifetimeExperience();
            UpdateCareerTimeline();
        }

        /// <summary>
        /// Opens the authenticated career page, and any exception from fetching or opening it falls
        /// back to the public career URL. If the component was destroyed during the await, nothing
        /// is opened.
        /// </summary>
        public async Task RedirectToCareerInfo() {
            try {
                var url = await urlProvider.GetAuthUrl(RidersPortalAuthUrl.MyCareer);

                if (IsDestroyed) {
                    return;
                }
                UIUtils.OpenUrl(url);
            } catch {
                UIUtils.OpenUrl(urlProvider.GetPublicUrl(RidersPortalAuthUrl.MyCareer.ToPublic()));
            }
        }

        /// <summary>
        /// Stops without touching the screen if the main level, the current level or the level
        /// index is missing, so the views keep whatever they showed before.
        /// </summary>
        private void UpdateCareerData() {
            var currentCareerLevelMainData = careerManager.GetCurrentMainLevel();
            if (currentCareerLevelMainData == null) {
                return;
            }

            var currentCareerLevelData = careerManager.GetCurrentLevel();

            if(currentCareerLevelData == null) {
                return;
            }

            var careerLevelNum = GetCurrentCareerLevel();
            if(careerLevelNum == -1) { return; }

            var currentLevelCompletionData = careerManager.GetLevelHistory(currentCareerLevelData.Id);
            var userExperiencePercentile = careerManager.GetCurrentLevelPercentile();

            var userLevelDistributionData = careerManager.GetCareerLevelsDistribution();
            // Caps the level number to the number of distribution buckets, so level 12 with 10
            // buckets gives 10 and the last bar is highlighted. With no distribution the value
            // becomes -1, which the distribution view shows as its no-data placeholder.
            var croppedUserLevelNum = Math.Min(careerLevelNum, userLevelDistributionData != null ? userLevelDistributionData.Length : -1);
            // The completion date is null when the level has no history entry.
            screen.SetCareerData(currentCareerLevelMainData, careerLevelNum, croppedUserLevelNum, currentLevelCompletionData?.ReachedAt, userExperiencePercentile);

            UpdateLevelDistributionData(userLevelDistributionData);
        }

        private void UpdateLevelDistributionData(float[] distribution) {
            screen.SetDistributionGraphData(distribution);
        }

        private void UpdateLifetimeExperience() {
            var careerSummary = careerManager.GetCareerInfo();
            if(careerSummary == null) {
                return;
            }

            screen.SetLifetimeExperience(careerSummary.ExperienceOverall);
        }

        private void UpdateCareerTimeline() {
            screen.SetCareerTimelineData(careerManager);
        }

        /// <summary>
        /// Turns the zero-based level index into a 1-based level number, so index 0 gives 1; -1
        /// means there is no current level.
        /// </summary>
        private int GetCurrentCareerLevel() {
            careerManager.GetCurrentLevel(out var index);

            if(index != -1) {
                return index + 1;
            }

            return -1;
        }

        public void UpdateCareerTest() {
            UpdateCareerData();
            UpdateLifetimeExperience();
            UpdateCareerTimeline();

        }
        
        void IHandle<CareerHistogramRefreshedMessage>.Handle(CareerHistogramRefreshedMessage message) {
            if (IsDestroyed) {
                return;
            }

            // A null message is ignored, and lifetime experience and the timeline are not
            // refreshed by this handler.
            if(message != null) {
                UpdateCareerData();
            }
        }
    }
}
