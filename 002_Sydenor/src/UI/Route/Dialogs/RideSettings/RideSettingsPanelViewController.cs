/*
 * Holds and edits the ride settings for one route on behalf of RideSettingsPanelView, which sits
 * on the same GameObject. Set must run first: it loads the chosen virtual partners, the personal
 * best and the route details, builds RideSettings from local and remote user settings, prepares
 * the training-start component and refreshes the view. Each handler then changes RideSettings,
 * refreshes the view where it calls Refresh, and writes settings through SaveUserSettings. A
 * SelectedVirtualPartnersUpdatedMessage for the same route reloads the partner count. StartRide
 * saves, closes the panel and begins training.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Sydenor.Backend.Challenge;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.Model;
using ArApp.Bff.Model.Content.Response.Route;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Utils.Threading;
using PeldaRia.UI.Controller;
using Sydenor.UI.Common.Command;
using Sydenor.UI.Route.Content.ControlComponents;
using Sydenor.UI.Sys.RemoteAnalytics;
using Caliburn.Micro;
using global::PeldaRia.Utils;

namespace Sydenor.UI.Route.Dialogs.RideSettings
{
    public class RideSettingsPanelViewController : ViewController, IHandle<SelectedVirtualPartnersUpdatedMessage>
    {
        /// <summary>
        /// Null until Set finishes its awaits; SaveUserSettings and ResetView check for that.
        /// </summary>
        public RideSettings RideSettings { get; private set; }
        
        private IUserSettingsManager userSettingsManager;
        private IChallengeManager challengeManager;
        private RideSettingsPanelView view;
        private VirtualPartnerManager virtualPartnerManager;
        private List<VirtualPartnerData> virtualPartners;
        /// <summary>
        /// A shared empty list assigned by ResetView, which replaces the loaded list instead of
        /// clearing it.
        /// </summary>
        private static readonly List<VirtualPartnerData> EmptyVirtualPartnersList = new List<VirtualPartnerData>();
        private IRouteManager routeManager;
        private IUiAnalyticsManager uiAnalyticsManager;
        private IFeatureManager featureManager;
        private TrainingStartControlComponent startTrainingComponent;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<RideSettingsPanelView>();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            challengeManager = IoC.Get<IChallengeManager>();
            virtualPartnerManager = IoC.Get<VirtualPartnerManager>();
            routeManager = IoC.Get<IRouteManager>();
            uiAnalyticsManager = IoC.Get<IUiAnalyticsManager>();
            featureManager = IoC.Get<IFeatureManager>();

            startTrainingComponent = new TrainingStartControlComponent();
        }

        /// <summary>
        /// This method is async void, so callers cannot await it, and the view shows no new state
        /// until the final Refresh. Time-trial mode forces a reality level of 1; otherwise the
        /// remote setting is used. A missing personal best becomes a zero duration, which Refresh
        /// treats as no record.
        /// </summary>
        public async void Set(int routeId)
        {
            virtualPartners = virtualPartnerManager.LoadChosenVirtualPartners(routeId).ToList();
            var personalBest = await virtualPartnerManager.LoadPersonalBest(routeId, CancellationToken.None);
            var route = await routeManager.GetRouteDetailAsync(routeId, token: CancellationToken.None);
            var localSettings = userSettingsManager.GetLocalSettings();
            var rideMode = localSettings.PreferredRideMode;
            
            RideSettings = new RideSettings
            {
                RouteOverview = route.RouteOverview,
                PersonalRecord = personalBest?.Duration ?? TimeSpan.FromSeconds(0),
                GhostRidersCount = localSettings.GhostRiderCount,
                RealityLevel = rideMode == RideMode.TimeTrial ? 1f : userSettingsManager.GetRemoteSettings().RealityLevel,
                PersonalRecordComparisonEnabled = localSettings.PersonalBestVirtualRider,
                VirtualPartnersCount = virtualPartners?.Count ?? 0,
                AIBuddyMode = localSettings.AIBuddyMode,
                RideMode = rideMode
            };

            // Prepares the component that StartRide later uses, passing this route's id and flags.
            startTrainingComponent.Init(new RouteButtonsViewModel(new RouteButtonsViewModelContractData
            {
                Id = routeId, IsFavourite = route.IsFavourite, IsArRoute = route.IsAr, IsVideoRoute = route.IsVideoRoute,
                PersonalRecord = route.PersonalRecord
            }));
            
            view.Refresh();
        }

        public void ToggleRideMode(int index)
        {
            // Index 0 and any unexpected index map to JustRide; only 1 selects TimeTrial.
            RideMode mode = index switch
            {
                0 => RideMode.JustRide,
                1 => RideMode.TimeTrial,
                _ => RideMode.JustRide
            };

            // Re-selecting the current mode does nothing: no analytics event, no command and no
            // save.
            if (RideSettings.RideMode == mode) return;
            
            uiAnalyticsManager.SendAddressableInteraction<RideSettingsPanelView>(view, mode.ToString());
            
            RideSettings.RideMode = mode;
            
            UIController.Instance.AppCommandDispatcher.Dispatch(new SetPreferredRideModeCommand(mode));
            
            // Refresh hides or shows the reality level row, which depends on the mode.
            view.Refresh();
            
            SaveUserSettings();
        }

        public bool IsAIBuddyAvailable()
        {
            return featureManager.HasFlag(FeatureFlag.AIBuddy);
        }
        public void TogglePersonalRecordComparison(bool enable)
        {
            RideSettings.PersonalRecordComparisonEnabled = enable;
            SaveUserSettings();
        }

        public void ToggleAIBuddy(bool enable)
        {
            // Enabling maps to Normal difficulty and disabling to Off; Refresh shows any mode
            // other than Off as on.
            RideSettings.AIBuddyMode = (EtaRidersDifficulty)(enable ? (int)EtaRidersDifficulty.Normal : (int)EtaRidersDifficulty.Off);
            SaveUserSettings();
        }
        
        public void IncreaseGhostRidersCount()
        {
            // Steps through the fixed GhostRiderCountValues list and clamps at both ends. Example:
            // at the last entry, index++ passes the end and is clamped back, so the count stays
            // the same but the view is still refreshed and the settings saved again.
            var index = UserSettingsDataLocal.GhostRiderCountValues.IndexOf(RideSettings.GhostRidersCount);
            index++;
            index = Math.Clamp(index, 0, UserSettingsDataLocal.GhostRiderCountValues.Length - 1);
            RideSettings.GhostRidersCount = UserSettingsDataLocal.GhostRiderCountValues[index];
            view.Refresh();
            SaveUserSettings();
        }

        public void DecreaseGhostRidersCount()
        {
            var index = UserSettingsDataLocal.GhostRiderCountValues.IndexOf(RideSettings.GhostRidersCount);
            index--;
            index = Math.Clamp(index, 0, UserSettingsDataLocal.GhostRiderCountValues.Length - 1);
            RideSettings.GhostRidersCount = UserSettingsDataLocal.GhostRiderCountValues[index];
            view.Refresh();
            SaveUserSettings();
        }

        public void IncreaseRealityLevel()
        {
            // The same clamped stepping over RealityLevels; the current value is looked up by
            // equality in that list.
            var index = UserSettingsDataRemote.RealityLevels.IndexOf(RideSettings.RealityLevel);
            index++;
            index = Math.Clamp(index, 0, UserSettingsDataRemote.RealityLevels.Length - 1);
            RideSettings.RealityLevel = UserSettingsDataRemote.RealityLevels[index];
            view.Refresh();
            SaveUserSettings();
        }

        public void DecreaseRealityLevel()
        {
            var index = UserSettingsDataRemote.RealityLevels.IndexOf(RideSettings.RealityLevel);
            index--;
            index = Math.Clamp(index, 0, UserSettingsDataRemote.RealityLevels.Length - 1);
            RideSettings.RealityLevel = UserSettingsDataRemote.RealityLevels[index];
            view.Refresh();
            SaveUserSettings();
        }

        public void ShowVirtualPartnersScreen()
        {
            // The selection screen reports back through SelectedVirtualPartnersUpdatedMessage,
            // which Handle below processes.
            UIController.Instance.ScreensController.Push(new VirtualPartnerSelectionScreenAddress(RideSettings.RouteOverview.Id));
        }

        public void StartRide()
        {
            // Settings are written while RideSettings still holds the panel's values, before the
            // panel is popped.
            SaveUserSettings();

            // The panel is popped before training starts, and the training task is started through
            // AsyncCall without being awaited here.
            UIController.Instance.ScreensController.Pop();
            
            // Either mode starts the ride; the ride opens with its time-trial warm-up.
            startTrainingComponent.StartTraining().AsyncCall();
        }

        public void ResetView()
        {
            // Before Set has finished there is nothing to reset.
            if (RideSettings == null) return;
            // Defaults: Just Ride, reality level 1, three ghost riders, no virtual partners, no
            // personal-record comparison, and AI buddy at Normal.
            RideSettings.RideMode = RideMode.JustRide;
            RideSettings.RealityLevel = 1f;
            RideSettings.GhostRidersCount = 3;
            RideSettings.VirtualPartnersCount = 0;
            RideSettings.PersonalRecordComparisonEnabled = false;
            virtualPartners = EmptyVirtualPartnersList;
            RideSettings.AIBuddyMode = EtaRidersDifficulty.Normal;

            view.Refresh();
            
            SaveUserSettings();
            // The empty partner list is stored for this route through the partner manager,
            // separately from the user settings saved above.
            virtualPartnerManager.SaveChosenVirtualPartners(RideSettings.RouteOverview.Id, virtualPartners);
        }

        private void SaveUserSettings()
        {
            // Ride mode, ghost rider count, record comparison and AI buddy mode go to local
            // settings, and only reality level goes to remote settings; the partner count is not
            // stored here.
            if (RideSettings == null) return;

            userSettingsManager.SaveLocalSettings(data =>
            {
                data.PreferredRideMode = RideSettings.RideMode;
                data.GhostRiderCount = RideSettings.GhostRidersCount;
                data.PersonalBestVirtualRider = RideSettings.PersonalRecordComparisonEnabled;
                data.AIBuddyMode = RideSettings.AIBuddyMode;
            });

            userSettingsManager.SaveRemoteSettings(data =>
            {
                data.RealityLevel = RideSettings.RealityLevel;
            });
        }

        void IHandle<SelectedVirtualPartnersUpdatedMessage>.Handle(SelectedVirtualPartnersUpdatedMessage message)
        {
            // Ignores updates for other routes and any that arrive after this component is
            // destroyed.
            if (message.TargetRouteId != RideSettings.RouteOverview.Id || IsDestroyed) return;
            virtualPartners = virtualPartnerManager.LoadChosenVirtualPartners(RideSettings.RouteOverview.Id).ToList();
            RideSettings.VirtualPartnersCount = virtualPartners?.Count ?? 0;
            view.Refresh();
        }
    }
}
