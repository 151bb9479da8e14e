/*
 * Drives the ride settings screen for one route. Set builds a RideSettings snapshot from local and
 * remote user settings and from the route's chosen virtual partners. User actions then edit that
 * snapshot, refresh the screen in some cases and write it back through SaveUserSettings. Awake
 * must run before Set, because it resolves the screen and the services that Set uses. Settings and
 * partner messages flow the other way, patching the snapshot and refreshing the screen, and
 * StartRide hands off to the training start component that Set initialised.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Route.Model;
using Sydenor.Backend.Route.PacePartner;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Route.Content.ControlComponents;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.RideSettings;
using Sydenor.UI.UIToolkit.RideSettings.PacePartners;
using PeldaRia.Utils;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Route.RideSettings
{
    public class RideSettingsScreenController : UitkScreenController, IHandle<SelectedVirtualPartnersUpdatedMessage>,
        IHandle<UserSettingsRemoteChangedMessage>, IHandle<UserSettingsLocalChangedMessage>
    {
        private IUserSettingsManager userSettingsManager;
        private IVirtualPartnerManager virtualPartnerManager;
        private TrainingStartControlComponent startTrainingComponent;
        private RideSettingsScreen screen;
        /// <summary>
        /// Assigned by Set; it suppresses the reality-level warning and is passed to the training
        /// start component.
        /// </summary>
        private bool openedAsLongTermChallengeStage;
        private PacePartnersDefaultSettingProvider pacePartnersDefaultSettingProvider;
        public RideSettings RideSettings { get; private set; }
        /// <summary>
        /// The warning shows for any non-default reality level except on long-term challenge
        /// stages. RideSettings is dereferenced here, so Set must have run first.
        /// </summary>
        public bool ShouldShowRealityLevelWarning => !RideSettings.IsDefaultRealityLevel && !openedAsLongTermChallengeStage;

        protected override void Awake()
        {
            base.Awake();

            // Later methods call screen.Refresh, so the base screen is expected to be a
            // RideSettingsScreen.
            screen = baseScreen as RideSettingsScreen;
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            virtualPartnerManager = IoC.Get<IVirtualPartnerManager>();
            startTrainingComponent = new TrainingStartControlComponent();
            pacePartnersDefaultSettingProvider = IoC.Get<PacePartnersDefaultSettingProvider>();
        }

        /// <summary>
        /// Rebuilds RideSettings from scratch on every call. Ghost riders and personal-record
        /// comparison come from local settings, while reality level, toggles and pace partners come
        /// from remote settings. Virtual partners are loaded per route id, and a null pace-partner
        /// array becomes empty.
        /// </summary>
        public void Set(RouteButtonsViewModel data, bool asLongTermChallenge = false)
        {
            var userSettingsRemote = userSettingsManager.GetRemoteSettings();
            var userSettingsLocal = userSettingsManager.GetLocalSettings();

            RideSettings = new RideSettings
            {
                RouteId = data.Id,
                IsArRoute = data.IsArRoute,
                IsVideoRoute = data.IsVideoRoute,
                PersonalRecord = data.PersonalRecord,
                GhostRidersCount = userSettingsLocal.GhostRiderCount,
                PacePartners = userSettingsRemote.PacePartners ?? Array.Empty<(int, float)>(),
                RealityLevel = userSettingsRemote.RealityLevel,
                PersonalRecordComparisonEnabled = userSettingsLocal.PersonalBestVirtualRider,
                VirtualPartners = virtualPartnerManager.LoadChosenVirtualPartners(data.Id),
                DraftingEnabled = userSettingsRemote.DraftingEnabled,
                AutopauseEnabled = userSettingsRemote.RouteAutoPause,
                RouteSegmentsEnabled = userSettingsRemote.RouteSegmentsEnabled,
                WarmupCooldownEnabled = userSettingsRemote.WarmupCooldownEnabled
            };
            
            // Stored before the component is initialised and the screen refreshed, so both see
            // this opening's mode.
            openedAsLongTermChallengeStage = asLongTermChallenge;
            
            //set data to child component which is responsible for starting the training
            startTrainingComponent.Init(data, openedAsLongTermChallengeStage);

            screen.Refresh();
        }

        /// <summary>
        /// The toggle methods only change the snapshot and persist it; unlike the stepping methods
        /// below, they do not refresh the screen.
        /// </summary>
        public void TogglePersonalRecordComparison(bool enable)
        {
            RideSettings.PersonalRecordComparisonEnabled = enable;
            SaveUserSettings();
        }

        public void ToggleDrafting(bool enable)
        {
            RideSettings.DraftingEnabled = enable;
            SaveUserSettings();
        }

        public void ToggleAutopause(bool enable)
        {
            RideSettings.AutopauseEnabled = enable;
            SaveUserSettings();
        }

        public void ToggleRouteSegments(bool enable)
        {
            RideSettings.RouteSegmentsEnabled = enable;
            SaveUserSettings();
        }

        public void ToggleWarmupCooldown(bool enable)
        {
            RideSettings.WarmupCooldownEnabled = enable;
            SaveUserSettings();
        }

        /// <summary>
        /// Finds the current value in the allowed list and moves one entry up, and the clamp holds
        /// the last entry. With a list such as [0, 1, 3, 5] and a current value of 3, index 2
        /// becomes 3, giving 5; at 5 the index stays at 3. If IndexOf returns -1 for an unlisted
        /// value, the result is the first entry.
        /// </summary>
        public void IncreaseGhostRidersCount()
        {
            var index = UserSettingsDataLocal.GhostRiderCountValues.IndexOf(RideSettings.GhostRidersCount);
            index++;
            index = Math.Clamp(index, 0, UserSettingsDataLocal.GhostRiderCountValues.Length - 1);
            RideSettings.GhostRidersCount = UserSettingsDataLocal.GhostRiderCountValues[index];
            screen.Refresh();
            SaveUserSettings();
        }

        /// <summary>
        /// Same lookup stepping down; the clamp keeps the first entry when the value is already
        /// lowest.
        /// </summary>
        public void DecreaseGhostRidersCount()
        {
            var index = UserSettingsDataLocal.GhostRiderCountValues.IndexOf(RideSettings.GhostRidersCount);
            index--;
            index = Math.Clamp(index, 0, UserSettingsDataLocal.GhostRiderCountValues.Length - 1);
            RideSettings.GhostRidersCount = UserSettingsDataLocal.GhostRiderCountValues[index];
            screen.Refresh();
            SaveUserSettings();
        }

        /// <summary>
        /// Steps through RealityLevels in the same way as ghost riders, starting from the index of
        /// the stored float.
        /// </summary>
        public void IncreaseRealityLevel()
        {
            var index = UserSettingsDataRemote.RealityLevels.IndexOf(RideSettings.RealityLevel);
            index++;
            index = Math.Clamp(index, 0, UserSettingsDataRemote.RealityLevels.Length - 1);
            RideSettings.RealityLevel = UserSettingsDataRemote.RealityLevels[index];
            screen.Refresh();
            SaveUserSettings();
        }

        public void DecreaseRealityLevel()
        {
            var index = UserSettingsDataRemote.RealityLevels.IndexOf(RideSettings.RealityLevel);
            index--;
            index = Math.Clamp(index, 0, UserSettingsDataRemote.RealityLevels.Length - 1);
            RideSettings.RealityLevel = UserSettingsDataRemote.RealityLevels[index];
            screen.Refresh();
            SaveUserSettings();
        }

        /// <summary>
        /// Opens partner management for this route and refreshes this screen when it closes. The
        /// partner list itself is replaced by the SelectedVirtualPartnersUpdatedMessage handler.
        /// </summary>
        public void ShowRidePartnersScreen()
        {
            var partnersScreen = Screens.Create<RidePartnerManagementScreen>();

            partnersScreen.Init(RideSettings.RouteId, false);
            partnersScreen.OnCloseAction += screen.Refresh;
            Screens.Push(partnersScreen);
        }

        public void StartRide()
        {
            // Saving comes first, so the current choices are persisted before this screen is
            // removed and training starts.
            SaveUserSettings();

            Screens.Pop(Screens.TopScreen, true);

            // The training task is not awaited here, so StartRide returns without waiting for it.
            startTrainingComponent.StartTraining().AsyncCall();
        }

        public void ShowHelpScreen()
        {
            Screens.Push(UitkScreensManager.Instance.InstantiateScreen<RideSettingsHelpScreen>());
        }

        /// <summary>
        /// Does nothing before Set has built RideSettings. Otherwise it restores fixed defaults:
        /// reality 1, no ghost riders or virtual partners, comparison and warm-up off, autopause,
        /// drafting and segments on, and the provider's pace partners. It then persists them,
        /// clears the route's stored partner choice and refreshes the screen.
        /// </summary>
        public void Reset()
        {
            if (RideSettings == null)
            {
                return;
            }

            RideSettings.RealityLevel = 1;
            RideSettings.GhostRidersCount = 0;
            RideSettings.VirtualPartners = new();
            RideSettings.PersonalRecordComparisonEnabled = false;
            RideSettings.AutopauseEnabled = true;
            RideSettings.DraftingEnabled = true;
            RideSettings.RouteSegmentsEnabled = true;
            RideSettings.WarmupCooldownEnabled = false;
            RideSettings.PacePartners = pacePartnersDefaultSettingProvider.GetResetPacePartners();

            SaveUserSettings();
            virtualPartnerManager.SaveChosenVirtualPartners(RideSettings.RouteId, new());
            screen.Refresh();
        }

        /// <summary>
        /// Skipped until Set has run. Ghost riders and personal-record comparison go to local
        /// settings and the rest to remote settings, matching where Set read them. Virtual partners
        /// are not written here; they are stored per route through the virtual partner manager.
        /// </summary>
        private void SaveUserSettings()
        {
            if (RideSettings == null)
            {
                return;
            }

            userSettingsManager.SaveLocalSettings(data =>
            {
                data.GhostRiderCount = RideSettings.GhostRidersCount;
                data.PersonalBestVirtualRider = RideSettings.PersonalRecordComparisonEnabled;
            });

            userSettingsManager.SaveRemoteSettings(data =>
            {
                data.RealityLevel = RideSettings.RealityLevel;
                data.DraftingEnabled = RideSettings.DraftingEnabled;
                data.RouteAutoPause = RideSettings.AutopauseEnabled;
                data.WarmupCooldownEnabled = RideSettings.WarmupCooldownEnabled;
                data.RouteSegmentsEnabled = RideSettings.RouteSegmentsEnabled;
                data.PacePartners = RideSettings.PacePartners;
            });
        }

        /// <summary>
        /// Only pace partners are taken from remote changes, with null mapped to empty as in Set;
        /// the other remote fields in the snapshot stay as they are.
        /// </summary>
        void IHandle<UserSettingsRemoteChangedMessage>.Handle(UserSettingsRemoteChangedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }
            
            RideSettings.PacePartners = message.Data.PacePartners ?? Array.Empty<(int, float)>();
            screen.Refresh();
        }

        /// <summary>
        /// Only the personal-record comparison flag is taken from local changes; the ghost-rider
        /// count stays as it is in the snapshot.
        /// </summary>
        void IHandle<UserSettingsLocalChangedMessage>.Handle(UserSettingsLocalChangedMessage message)
        {
            if (IsDestroyed)
            {
                return;
            }
            
            RideSettings.PersonalRecordComparisonEnabled = message.Data.PersonalBestVirtualRider;
            screen.Refresh();
        }

        /// <summary>
        /// Messages for other routes are ignored because partner choice is per route. ToList copies
        /// the selection, so later changes to the message's collection do not reach the snapshot.
        /// </summary>
        void IHandle<SelectedVirtualPartnersUpdatedMessage>.Handle(SelectedVirtualPartnersUpdatedMessage message)
        {
            if (message.TargetRouteId != RideSettings.RouteId || IsDestroyed)
            {
                return;
            }
            
            RideSettings.VirtualPartners = message.SelectedPartners.ToList();
            screen.Refresh();
        }
    }
}
