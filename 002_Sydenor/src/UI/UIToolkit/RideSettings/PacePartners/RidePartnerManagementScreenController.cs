/*
 * Runs the ride-partner management screen for one route, covering both pace partner passes and
 * virtual partners. Init must run first: it adopts or creates a PacePartnerManager, through which
 * RouteId and BaseWeight are read. Init then starts the background loads without awaiting them,
 * and each load ends by asking the screen to redraw its section. Pace partner rows come from the
 * remote settings, and each row takes the ETA of the loaded pass nearest its weight. Messages from
 * the event aggregator replace the chosen virtual partners and trigger redraws when settings
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.PacePartner;
using Sydenor.Backend.Route.PacePartner.Model;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Model;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Training.PacePartnerRiders;
using Sydenor.UI.UIToolkit.RideSettings.VirtualPartners;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.UIToolkit.RideSettings.PacePartners {
    public class RidePartnerManagementScreenController : UitkScreenController, IHandle<SelectedVirtualPartnersUpdatedMessage>, IHandle<UserSettingsLocalChangedMessage>, IHandle<UserSettingsRemoteChangedMessage> {
        /// <summary>
        /// Passed as the limit when requesting friends' virtual partners for the route.
        /// </summary>
        private const int FriendsLimit = 10;
        private RidePartnerManagementScreen screen;

        private Sydenor.Backend.Route.IRouteManager routeManager;
        private IUserSettingsManager userSettingsManager;
        private IUserAvatarManager userAvatarManager;
        private IVirtualPartnerManager virtualPartnerManager;

        /// <summary>
        /// Both read through pacePartnerManager, so any member that uses them throws until Init has
        /// assigned it.
        /// </summary>
        private int RouteId => pacePartnerManager.RouteId;
        private float BaseWeight => pacePartnerManager.BaseWeight;

        private PacePartnerManager pacePartnerManager;

        /// <summary>
        /// Starts as the same table the failure path in LoadPacePartners falls back to, until a
        /// load replaces it.
        /// </summary>
        private PacePartnerPassTable pacePartnerPasses = new(null);

        public List<VirtualPartnerData> ChosenVirtualPartners { get; private set; } = new();
        private List<VirtualPartnerData> friendVirtualPartners = new();

        public VirtualPartnerData PersonalRecordVirtualPartner { get; private set; }

        /// <summary>
        /// Needs both the local setting and a loaded record, so a failed load hides the record even
        /// when the setting is on.
        /// </summary>
        public bool ShowPersonalRecord => userSettingsManager.GetLocalSettings().PersonalBestVirtualRider && PersonalRecordVirtualPartner != null;

        protected override void Awake() {
            base.Awake();

            routeManager = IoC.Get<IRouteManager>();
            userSettingsManager = IoC.Get<IUserSettingsManager>();
            userAvatarManager = IoC.Get<IUserAvatarManager>();
            virtualPartnerManager = IoC.Get<IVirtualPartnerManager>();

            screen = baseScreen as RidePartnerManagementScreen;

            var settingsManager = IoC.Get<IUserSettingsManager>();
            // The lambda sets the flag and returns true only on the first open; on later opens it
            // sees the flag and returns false.
            settingsManager.SaveRemoteSettingsIf(x => {
                if (x.IsFlagTrue("pace-partners-discovered")) {
                    return false;
                }
                x.OneTimeFlags["pace-partners-discovered"] = true;
                return true;
            });
        }

        /// <summary>
        /// The loads are fire-and-forget through AsyncCall, so Init returns before any data
        /// arrives. Virtual partners load only outside a ride.
        /// </summary>
        public void Init(int routeIdToSet, bool inRide, PacePartnerManager manager) {
            pacePartnerManager = manager ?? new PacePartnerManager(routeIdToSet, inRide);
            LoadPacePartners().AsyncCall();

            if (!inRide) {
                LoadInitialVirtualPartners().AsyncCall();
            }
        }

        private async Task LoadInitialVirtualPartners() {
            // Friends and the personal record are awaited first, so the reload below sees them
            // together with the chosen list.
            await TrySetFriendVirtualPartners();
            ChosenVirtualPartners = virtualPartnerManager.LoadChosenVirtualPartners(RouteId);
            screen.ReloadVirtualPartners();
        }

        public void SetFlagOpenedFromRideMenu() {
            var settingsManager = IoC.Get<IUserSettingsManager>();
            settingsManager.SaveRemoteSettingsIf(x => {
                if (x.IsFlagTrue("pace-partners-in-ride-discovered")) {
                    return false;
                }
                x.OneTimeFlags["pace-partners-in-ride-discovered"] = true;
                return true;
            });
        }

        /// <summary>
        /// On any exception both values become null, so ShowVirtualPartnerSelectionScreen can pass
        /// a null friends list on.
        /// </summary>
        private async Task TrySetFriendVirtualPartners() {
            try {
                var loadedData = await virtualPartnerManager
                    .GetVirtualPartners(RouteId, limit: FriendsLimit);
                PersonalRecordVirtualPartner = loadedData.PersonalBestPartner;
                friendVirtualPartners = loadedData.FriendsList;
            }
            catch (Exception ex) {
                Log.Error(ex, "Failed to load virtual partners. Personal record and friends' virtual partners will not be available.");
                PersonalRecordVirtualPartner = null;
                friendVirtualPartners = null;
            }
        }

        private async Task LoadPacePartners() {
            try {
                var profile = await pacePartnerManager.LoadPacePartners();
                // The bike kind picks which set of passes the route manager returns.
                var bikeData = userAvatarManager.HasRoadBike() ? "road" : "timetrial";
                pacePartnerPasses = await routeManager.GetPacePartnersAsync(RouteId, bikeData, profile);
            }
            catch (Exception ex) {
                Log.Error(ex, "Failed to load pace partners data.");
                pacePartnerPasses = new PacePartnerPassTable(null);
            }
            // Reached after both success and failure, so the section is redrawn either way.
            UpdatePacePartnersSection();
        }

        public void AddPacePartner() {
            pacePartnerManager.AddPacePartner();
        }

        public void ShowVirtualPartnerSelectionScreen() {
            var screen = Screens.Create<VirtualPartnerSelectionScreen>();
            screen.Init(RouteId, PersonalRecordVirtualPartner, friendVirtualPartners);
            Screens.Push(screen);
        }

        public void RemovePacePartner(int id) {
            pacePartnerManager.RemovePacePartner(id);
        }

        private void UpdateRiderPower(int id, float wkg) {
            pacePartnerManager.UpdateRiderPower(id, wkg);
        }

        public void GroupAdjustRiderPower(bool increase) {
            pacePartnerManager.GroupAdjustRiderPower(increase, false);
        }

        public void EditPacePartner(int id) {
            var screen = Screens.Create<EditPacePartnerScreen>();
            var userSettings = userSettingsManager.GetRemoteSettings();
            // First throws if the remote settings hold no partner whose Kit equals id.
            var pacePartnerSettings = userSettings.PacePartners.First(x => x.Kit == id);
            screen.Init(id, BaseWeight, pacePartnerSettings.Weight, pacePartnerPasses);
            // Each power change from the edit screen is forwarded to the manager under this
            // partner's id.
            screen.RiderChanged += (newWkg) => {
                UpdateRiderPower(id, newWkg);
            };
            Screens.Push(screen);
        }

        private void UpdatePacePartnersSection() {
            // With no passes there is no ETA to show, so the screen drops the pace partner rows.
            if (pacePartnerPasses.IsEmpty) {
                screen.ReloadWithoutPPs();
                return;
            }

            // A null list counts as empty. Example: an entry with Kit 3 and Weight 2.5 becomes a
            // row with that kit's profile name and avatar and the ETA of the pass closest to 2.5.
            // Adding stays possible while the count is below MaxCount.
            var allPartners = userSettingsManager.GetRemoteSettings().PacePartners ?? Array.Empty<(int Kit, float Weight)>();
            var orderedPartners = allPartners.Select(pp => {
                var data = PacePartnerRidersFactory.GetProfileData(pp.Kit);
                var name = data.name;
                var avatarUrl = data.avatarUrl;
                var pass = pacePartnerPasses.GetClosestPass(pp.Weight);
                return (kit: pp.Kit, name, avatarUrl, eta: pass.Eta, weight: pp.Weight);
            }).ToList();
            screen.ReloadPacePartners(orderedPartners, allPartners.Length < PacePartnerRidersFactory.MaxCount);
        }

        public void RemoveVirtualPartner(VirtualPartnerData partnerToRemove) {
            // The personal best is not kept in ChosenVirtualPartners. Turning the local setting
            // off hides it through ShowPersonalRecord instead.
            if (partnerToRemove.Type == VirtualRiderType.MyPersonalBest) {
                userSettingsManager.SaveLocalSettings(settings => settings.PersonalBestVirtualRider = false);
                screen.ReloadVirtualPartners();
                return;
            }

            // The list is saved per route, but the screen is not reloaded on this path.
            ChosenVirtualPartners.Remove(partnerToRemove);
            virtualPartnerManager.SaveChosenVirtualPartners(RouteId, ChosenVirtualPartners);
        }

        void IHandle<SelectedVirtualPartnersUpdatedMessage>.Handle(SelectedVirtualPartnersUpdatedMessage message) {
            // A null message yields a null route id, which never equals RouteId, so it is ignored
            // just like a message for another route.
            if (message?.TargetRouteId != RouteId) {
                return;
            }
            // The message's list is copied, so later removals here do not change the sender's
            // collection.
            ChosenVirtualPartners = message.SelectedPartners.ToList();
            screen.ReloadVirtualPartners();
        }

        void IHandle<UserSettingsLocalChangedMessage>.Handle(UserSettingsLocalChangedMessage message) {
            if (message?.Data == null) {
                return;
            }
            // Local settings drive ShowPersonalRecord, so the virtual partner section is redrawn.
            screen.ReloadVirtualPartners();
        }

        void IHandle<UserSettingsRemoteChangedMessage>.Handle(UserSettingsRemoteChangedMessage message) {
            if (message?.Data == null) {
                return;
            }
            // Pace partner rows are built from remote settings, so a remote change rebuilds them.
            UpdatePacePartnersSection();
        }
    }
}
