/*
 * Builds the content containers for the achievements area: the overview page, the page for a
 * single achievement, and a swimlane of nearest achievements on the challenge tab. Each supported
 * address is bound to an async builder. Page builders collect their parts by requesting component
 * addresses back through GetContentContainerAsync, so a page resolves into the header, grid and
 * reward builders registered in this class. Most lists start from GetAchievements, which drops
 * notification-only entries. Each achievement is turned into a view model with its reward item and
 * preset looked up through the avatar manager, then wrapped in a tile.
 */
using Sydenor.Backend.Avatar;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements.Model;
using Sydenor.Backend.Career.Achievements.Content.Container;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.Challenge.Api;
using Sydenor.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Component;
using Sydenor.UI.Common.Dialog;
using Sydenor.UI.Common.Dialog.Command;
using Sydenor.UI.Common.Dialog.QR;
using Sydenor.UI.UserProfile.Career.Achievement.Dialog;
using Sydenor.UI.UserProfile.Career.Achievement.ListItem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.UI;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.Backend.Career.Achievements.Content {
    /// <summary>
    /// Keeps no state besides the three managers, so every builder call reads the achievement list
    /// from the career manager again.
    /// </summary>
    public class AchievementsContentProvider : SubContentProvider {
        readonly CareerManager careerManager;
        readonly IChallengeManager challengeManager;
        readonly IUserAvatarManager userAvatarManager;

        public AchievementsContentProvider(CareerManager careerManager, IChallengeManager challengeManager, IUserAvatarManager userAvatarManager) {
            // Null managers are rejected here, so the builders below never check for them.
            this.careerManager = careerManager ?? throw new ArgumentNullException(nameof(careerManager));
            this.challengeManager = challengeManager ?? throw new ArgumentNullException(nameof(challengeManager));
            this.userAvatarManager = userAvatarManager ?? throw new ArgumentNullException(nameof(userAvatarManager));
        }

        /// <summary>
        /// Binds each address to a lambda that takes the address, a refresh argument and a
        /// cancellation token. None of these lambdas uses the refresh argument, and only the two
        /// page builders pass the token on.
        /// </summary>
        protected override void SetSupportedContent() {
            SetAchievementsScreenSupportedContent();
            SetAchievementDetailSupportedContent();
            SetChallengeTabSupportedContent();
        }

        void SetChallengeTabSupportedContent() {
            // The swimlane's own address is also its view-more target. Its tiles come from
            // GetNearestAchievements, so there are at most seven.
            AddContainerSupport(AddressRegistry.DashboardAddress.ChallengeTab.NearestAchievementsSwimlane,
                async (addr, refresh, ct) => {
                    string title = I18n.Get("AchievementsSwimlaneNearestTitle");
                    var viewMore = addr;
                    var tiles = await GetNearestAchievements(addr);

                    return ContentContainerFactory.CreateSwimLane(viewMore, title, null,
                        SwimLanePresentationStyle.Medium, tiles, false, false);
                });
        }

        void SetAchievementsScreenSupportedContent() {
            // The overview page is a composite. Its builder asks for each child by component
            // address, and those requests land on the header and grid registrations below.
            AddContainerSupport(AddressRegistry.DetailAddress.Achievements.Page,
                async (addr, _, ct) => await CreateAchievementsContentContainers(addr, ct));

            AddContainerSupport(AddressRegistry.DetailAddress.Achievements.Header,
                async (addr, refresh, ct) => {
                    // The header counts the full career achievement list and a fresh query of
                    // completed challenges. It does not use the filtered list that the grids use.
                    var achievementsViewModel = await GetAchievementsContent();

                    return ContentContainerFactory.CreateDetailPageHeader(addr, achievementsViewModel);
                });

            AddContainerSupport(AddressRegistry.DetailAddress.Achievements.DistanceAchievementsGrid,
                async (addr, refresh, ct) => {
                    string title = I18n.Get("AchievementsGridDistanceTitle");
                    var achievements = await GetIndoorAchievementsByType(addr, AchievementType.Distance);

                    return ContentContainerFactory.CreateGrid(addr, title, SwimLanePresentationStyle.Small, null, achievements, false, false);
                });

            AddContainerSupport(AddressRegistry.DetailAddress.Achievements.ElevationAchievementsGrid,
                async (addr, refresh, ct) => {
                    string title = I18n.Get("AchievementsGridElevationTitle");
                    var achievements = await GetIndoorAchievementsByType(addr, AchievementType.Elevation);

                    return ContentContainerFactory.CreateGrid(addr, title, SwimLanePresentationStyle.Small, null, achievements, false, false);
                });

            AddContainerSupport(AddressRegistry.DetailAddress.Achievements.CaloriesAchievementsGrid,
                async (addr, refresh, ct) => {
                    string title = I18n.Get("AchievementsGridEnergyTitle");
                    var achievements = await GetIndoorAchievementsByType(addr, AchievementType.Calories);

                    // This is the only grid here that passes true as the first trailing flag. The
                    // other grids pass false there.
                    return ContentContainerFactory.CreateGrid(addr, title, SwimLanePresentationStyle.Small, null, achievements, true, false);
                });

            AddContainerSupport(AddressRegistry.DetailAddress.Achievements.DurationAchievementsGrid,
                async (addr, refresh, ct) => {
                    string title = I18n.Get("AchievementsGridDurationTitle");
                    var achievements = await GetIndoorAchievementsByType(addr, AchievementType.Duration);

                    return ContentContainerFactory.CreateGrid(addr, title, SwimLanePresentationStyle.Small, null, achievements,
                        false, false);
                });

            AddContainerSupport(AddressRegistry.DetailAddress.Achievements.OutdoorAchievementsGrid,
                async (addr, refresh, ct) => {
                    string title = I18n.Get("AchievementsGridOutdoorTitle");
                    // The outdoor grid gets a nav-button action that opens the outdoor info page.
                    // Only this grid and the countries grid get an action.
                    var onNavButtonClicked = new Action(ShowOutdoorAchievementsInfo);
                    var achievements = await GetOutdoorAchievements(addr);

                    return ContentContainerFactory.CreateGrid(addr, title, SwimLanePresentationStyle.Small, onNavButtonClicked, achievements, false, false);
                });

            AddContainerSupport(AddressRegistry.DetailAddress.Achievements.CountriesVisitedAchievementsGrid,
                async (addr, refresh, ct) => {
                    string title = I18n.Get("AchievementsGridCountriesVisitedTitle");
                    var onNavButtonClicked = new Action(ShowVisitedCountriesInfoDialog);
                    // The list goes through the indoor filter, so outdoor achievements of the
                    // CountriesVisited type do not appear in this grid.
                    var achievements = await GetIndoorAchievementsByType(addr, AchievementType.CountriesVisited);

                    return ContentContainerFactory.CreateGrid(addr, title, SwimLanePresentationStyle.Small, onNavButtonClicked, achievements, false, false);
                });

            AddContainerSupport(AddressRegistry.DetailAddress.Achievements.CompletedWorkoutsAchievementsGrid,
                async (addr, refresh, ct) => {
                    string title = I18n.Get("AchievementsGridCompletedWorkoutsTitle");
                    var achievements = await GetIndoorAchievementsByType(addr, AchievementType.WorkoutsCompleted);

                    return ContentContainerFactory.CreateGrid(addr, title, SwimLanePresentationStyle.Small, null, achievements, false, false);
                });
        }

        void SetAchievementDetailSupportedContent() {
            AddContainerSupport(AddressRegistry.DetailAddress.Achievement.Page,
                async (addr, _, ct) => await CreateAchievementDetailContentContainer(addr, ct));

            AddContainerSupport(AddressRegistry.DetailAddress.Achievement.Header,
                async (addr, refresh, ct) => {
                    // For an unknown or notification-only id, the header gets the empty view model
                    // from GetAchievementDetail rather than an error.
                    var achievement = await GetAchievementDetail(addr);

                    return ContentContainerFactory.CreateDetailPageHeader(addr, achievement);
                });

            AddContainerSupport(AddressRegistry.DetailAddress.Achievement.Reward,
                async (address, _, ct) => {
                    string title = I18n.Get("AchievementDetailRewardTitle");
                    // The list holds zero, one or two tiles, so the Large swimlane may be built
                    // with no tiles at all.
                    var containers = await GetAchievementReward(address);

                    return ContentContainerFactory.CreateSwimLane(address, title, null, SwimLanePresentationStyle.Large, containers, false, false, null);
                });
        }

        /// <summary>
        /// The page background uses the badge image when the achievement is completed and the
        /// locked image otherwise. The model returned for an unknown id carries null data, in which
        /// case no background image is set.
        /// </summary>
        async Task<IContentContainer> CreateAchievementDetailContentContainer(IAddressable addr, CancellationToken ct) {
            // The background follows completion. A completed achievement uses Badge.Url, and an
            // uncompleted one uses Badge.LockedUrl. With null Data, the ?. operators give null,
            // and the comparison with true makes the nullable result count as not completed.
            var model = await GetAchievementDetail(addr);
            var background = model.Data?.IsCompleted() == true ? model.Data.Badge.Url : model.Data?.Badge?.LockedUrl;
            var meta = new ContentContainerMetaData(null, null, new BackgroundImageViewModel(background, BackgroundImageViewModel.BackgroundType.Dynamic, true));
            // The children are awaited one after another in list order. The component names must
            // match registered addresses, or these requests will not reach the builders above.
            var containers = new List<IContentContainer> {
                await GetContentContainerAsync(addr.WithComponent("HeaderContainerId"), false, ct),
                await GetContentContainerAsync(addr.WithComponent("AchievementRewardSwimlaneContainerId"), false, ct)
            };

            return new PageCompositeContentContainer(addr, containers, meta);
        }

        async Task<IContentContainer> CreateAchievementsContentContainers(IAddressable addr, CancellationToken ct) {
            // The children are fetched one by one in the order listed, and the composite receives
            // them in that order.
            var containers = new List<IContentContainer> {
                await GetContentContainerAsync(addr.WithComponent("HeaderContainerId"), false, ct),
                await GetContentContainerAsync(addr.WithComponent("CompletedWorkoutsAchievementsGridContainerId"), false, ct),
                await GetContentContainerAsync(addr.WithComponent("CountriesVisitedAchievementsGridContainerId"), false, ct),
                await GetContentContainerAsync(addr.WithComponent("DistanceAchievementsGridContainerId"), false, ct),
                await GetContentContainerAsync(addr.WithComponent("AscentAchievementsGridContainerId"), false, ct),
                await GetContentContainerAsync(addr.WithComponent("CaloriesAchievementsGridContainerId"), false, ct),
                await GetContentContainerAsync(addr.WithComponent("DurationAchievementsGridContainerId"), false, ct),
                await GetContentContainerAsync(addr.WithComponent("OutdoorAchievementsGridContainerId"), false, ct),
                ContentContainerFactory.CreateGrid(AddressRegistry.DetailAddress.Achievements.CompletedChallengesGrid, I18n.Get("ChallengeTabCompletedChallenges"),
                SwimLanePresentationStyle.Small, null, null, false, false)
            };

            return new PageCompositeContentContainer(addr, containers);
        }

        async Task<AchievementViewModel> GetAchievementDetail(IAddressable address) {
            // Throws for an address of any other screen. The header and reward builders call this
            // with the address they were given, so that address must pass this check.
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.Achievement.Page)) {
                throw new ArgumentException($"The data fetch method does not support given address: {address}!");
            }

            var achievementId = address.GetParameter("achievement-id");
            // Notification-only achievements are removed from this list, so their ids find no
            // match and fall through to the empty model.
            var achievements = GetAchievements();
            var achievementData = achievements.FirstOrDefault(a => a.Id == achievementId);

            if (achievementData == null) {
                // The empty model has null data, is not unlocked, has no reward item or preset,
                // and has an empty string.
                return await Task.FromResult(new AchievementViewModel(null, false, null, null, ""));
            }

            // The whole list is passed so that the unlock state can be worked out against the
            // other achievements.
            return await CreateAchievementViewModel(achievementData, achievements, userAvatarManager);
        }

        async Task<List<IContentContainer>> GetAchievementReward(IAddressable address) {
            if (!address.IsOfScreen(AddressRegistry.DetailAddress.Achievement.Page)) {
                throw new ArgumentException($"The data fetch method does not support given address: {address}!");
            }

            // An unknown id returns this empty list rather than throwing, so the reward swimlane
            // is simply empty.
            var containers = new List<IContentContainer>();
            var achievementId = address.GetParameter("achievement-id");
            var achievements = GetAchievements();
            var achievement = achievements.FirstOrDefault(a => a.Id == achievementId);

            if (achievement == null) {
                return containers;
            }

            // The item and the preset are independent. Each is looked up only when its id is
            // non-empty and is added only when the lookup returns a value. The item tile always
            // comes before the preset tile.
            if (!string.IsNullOrEmpty(achievement.RewardItemId)) {
                var rewardItem = await achievement.GetRewardItem(userAvatarManager);

                if (rewardItem != null) {
                    // The view model carries the achievement's completion state together with the
                    // reward.
                    var rewardTileViewModel = new AchievementRewardViewModel(rewardItem, achievement.IsCompleted(), null, null);

                    containers.Add(new AchievementRewardTileContainer(address, rewardTileViewModel));
                }
            }

            if (!string.IsNullOrEmpty(achievement.RewardPresetId)) {
                var rewardPreset = await achievement.GetRewardPreset(userAvatarManager);

                if (rewardPreset != null) {
                    var rewardTileViewModel = new AchievementRewardViewModel(rewardPreset, achievement.IsCompleted(), null, null);

                    containers.Add(new AchievementRewardTileContainer(address, rewardTileViewModel));
                }
            }

            return containers;
        }



        async Task<AchievementsViewModel> GetAchievementsContent() {
            // This reads the unfiltered list, so notification-only achievements count toward the
            // header but are never shown as tiles.
            var achievements = careerManager.GetCareerAchievements();

            // The filter starts from the all-challenges filter and is narrowed to completed ones.
            // Only the count of the result is used.
            var completedChallenges = ChallengesQueryFilter.CreateAllChallengesFilter();

            completedChallenges.IsCompleted = true;
            var challenges = await challengeManager.GetFreshChallengesAsync(completedChallenges);
            
            // Task.FromResult is awaited at once, so the method just returns the view model.
            return await Task.FromResult(new AchievementsViewModel(achievements, challenges.Count, ""));
        }

        List<CareerAchievementData> GetAchievements() {
            // A new filtered list is built on each call. Callers pass that same list on as
            // allAchievements so that unlock checks see the same set.
            var achievements = careerManager.GetCareerAchievements().Where(a => !a.NotificationOnly).ToList();
            return achievements;
        }

        async Task<List<IContentContainer>> GetIndoorAchievementsByType(IAddressable addr, AchievementType type) {
            var containers = new List<IContentContainer>();
            var allAchievements = GetAchievements();

            // Ordering by a bool in descending order puts unlocked achievements first, then sorts
            // by goal target from low to high. For example, locked 100, unlocked 200 and unlocked
            // 50 come out as 50, 200, 100.
            foreach (var a in allAchievements.Where(a => !a.IsOutdoor && a.GetAchievementType() == type)
                .OrderByDescending(a => a.IsUnlocked(allAchievements))
                .ThenBy(a => a.GetTotalGoalTargetValue())) {
                    // The view models are built one after another, with two reward lookups awaited
                    // for each achievement.
                    var viewModel = await CreateAchievementViewModel(a, allAchievements, userAvatarManager);

                    containers.Add(new AchievementTileContainer(addr, viewModel));
                }

            return await Task.FromResult(containers);
        }

        async Task<List<IContentContainer>> GetOutdoorAchievements(IAddressable addr) {
            var containers = new List<IContentContainer>();
            var allAchievements = GetAchievements();

            // There is no type filter here. Every outdoor achievement goes into one grid, ordered
            // the same way as the indoor grids.
            foreach (var a in allAchievements.Where(a => a.IsOutdoor)
                .OrderByDescending(a => a.IsUnlocked(allAchievements))
                .ThenBy(a => a.GetTotalGoalTargetValue())) {
                    var viewModel = await CreateAchievementViewModel(a, allAchievements, userAvatarManager);

                    containers.Add(new AchievementTileContainer(addr, viewModel));
                }

            return await Task.FromResult(containers);
        }

        async Task<List<IContentContainer>> GetNearestAchievements(IAddressable addr) {
            var containers = new List<IContentContainer>();
            var allAchievements = GetAchievements();

            // Only achievements that are unlocked and not yet completed qualify. They are ordered
            // by progress from high to low, and the first seven are kept. With fewer candidates
            // the list is shorter, and with none the swimlane has no tiles.
            foreach (var a in allAchievements
                .Where(a => !a.IsCompleted() && a.IsUnlocked(allAchievements))
                .OrderByDescending(a => a.GetProgress()).Take(7)) {
                    var viewModel = await CreateAchievementViewModel(a, allAchievements, userAvatarManager);

                    containers.Add(new AchievementTileContainer(addr, viewModel));
                }

            return await Task.FromResult(containers);
        }

        /// <summary>
        /// The parameter hides the field of the same name, and callers pass the field. Unlike
        /// GetAchievementReward, both reward lookups run even when the reward ids are empty.
        /// </summary>
        async Task<AchievementViewModel> CreateAchievementViewModel(CareerAchievementData achievement, List<CareerAchievementData> allAchievements, IUserAvatarManager userAvatarManager) {
            var isUnlocked = achievement.IsUnlocked(allAchievements);
            var rewardItem = await achievement.GetRewardItem(userAvatarManager);
            var rewardPreset = await achievement.GetRewardPreset(userAvatarManager);
            var model = new AchievementViewModel(achievement, isUnlocked, rewardItem, rewardPreset, "");
            
            return model;
        }

        void ShowOutdoorAchievementsInfo() {
            var supportLink = "https://support.example/kb";

            // When an external browser cannot be used, the link is shown in a QR dialog instead of
            // being opened directly.
            if (!AppConfig.CanUseExternalBrowser) {
                var dialog = UIRect.Create<QRDialog>();
                var dialogViewModel = new QRDialogViewModel(I18n.Get("AchievementsOutdoorInfoDialogTitle"),
                    I18n.Get("QRDialogMessage", supportLink), supportLink);

                // The dialog data is set inside the callback handed to ShowDialogCommand, not
                // before the command is dispatched.
                UIController.Instance.AppCommandDispatcher.Dispatch(new ShowDialogCommand(dialog, () => {
                    dialog.SetData(dialogViewModel);
                }));
            } else {
                UIUtils.OpenUrl(supportLink);
            }
        }

        /// <summary>
        /// Creates the countries info dialog and shows it at once, without setting any data on it.
        /// </summary>
        void ShowVisitedCountriesInfoDialog() {
            (UIRect.Create<VisitedCountriesInfoDialog>()).ShowDialog();
        }
    }
}
