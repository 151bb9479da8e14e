/*
 * Manages the pace partner riders of a route training. The constructor builds riders from the
 * training settings and registers each one with the training and the SignalR app state provider. A
 * remote user settings message matches the incoming (id, wkg) list to the current riders by id: it
 * updates the power of riders it already has, adds new ones and removes missing ones. Update runs
 * each frame and, once the training runs, lets riders wait for a nearly stopped main rider and
 * adjusts their power from the time gap. A main rider teleport moves every rider with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using PeldaRia.Logging;
using Sydenor.Backend;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.FeatureFlags;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.PacePartner.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Settings;
using Sydenor.Backend.User;
using PeldaRia.Utils.Threading;

namespace Sydenor.UI.Training.PacePartnerRiders
{
    public sealed class PacePartnerRidersController : EventAggregatorSubscriber,
        Caliburn.Micro.IHandle<Backend.User.Settings.UserSettingsRemoteChangedMessage>
    {
        private static readonly ILogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// The main rider counts as stopped below this speed, and a rider with a positive time gap
        /// then waits.
        /// </summary>
        private const int MinimumMainRiderSpeedBeforeRiderStops = 1;

        private readonly IAssetInstanceManager assetInstanceManager;
        private readonly bool canRidersHavePowerNoise;
        private readonly IRouteManager routeManager;
        private readonly IUserAvatarManager userAvatarManager;
        private readonly Backend.User.Model.IUserProfile user;
        private readonly ISignalRAppStateProvider signalRAppStateProvider;
        /// <summary>
        /// Taken from the first pace partner definition in the settings, or fetched later by
        /// GetPassTable and cached, so it is not readonly.
        /// </summary>
        private PacePartnerPassTable pacePartnerPassTable;
        private readonly bool shouldRidersHaveFixedPower;
        public int PacePartnerCount => riders.Count;

        /// <summary>
        /// Every rider added here is also added to Training, and every removal is mirrored there
        /// too. The list is then republished to the SignalR provider.
        /// </summary>
        private readonly List<PacePartnerRider> riders = new List<PacePartnerRider>();

        public PacePartnerRidersController(BaseRouteTraining<RouteRider> training, TrainingScreenSettings trainingSettings)
            : base(null, true)
        {
            Training = training;
            assetInstanceManager = Caliburn.Micro.IoC.Get<IAssetInstanceManager>();
            var featureFlag = Caliburn.Micro.IoC.Get<IFeatureFlagManager>();
            routeManager = Caliburn.Micro.IoC.Get<IRouteManager>();
            var userProfileManager = Caliburn.Micro.IoC.Get<IUserProfileManager>();
            userAvatarManager = Caliburn.Micro.IoC.Get<IUserAvatarManager>();
            signalRAppStateProvider = Caliburn.Micro.IoC.Get<ISignalRAppStateProvider>();

            // Unsubscribed in DoDisposeManaged.
            Training.MainRider.RouteDistanceModifiedAction += OnMainRiderTeleported;

            user = userProfileManager.GetUser();
            pacePartnerPassTable = trainingSettings.PacePartners?.FirstOrDefault()?.PassTable;

            // Both flags default to true when there is no flag manager.
            canRidersHavePowerNoise = featureFlag?.GetBool(FeatureFlag.PacePartnerPowerNoise, true) ?? true;
            shouldRidersHaveFixedPower = featureFlag?.GetBool(FeatureFlag.PacePartnerFixedPower, true) ?? true;
            trainingSettings.PacePartners?.ForEach((ppDefinition) =>
            {
                AddPacePartnerRider(ppDefinition);
            });

            // Riders whose creation failed are not in the list, because AddPacePartnerRider
            // returns null without adding them.
            signalRAppStateProvider.SetPacePartners(riders);
        }

        /// <summary>
        /// Returns the cached table if there is one. Otherwise it fetches by route id, the
        /// "road"/"timetrial" value and the user. A null result is stored, so the next call fetches
        /// again.
        /// </summary>
        private async Task<PacePartnerPassTable> GetPassTable()
        {
            if (pacePartnerPassTable != null)
            {
                return pacePartnerPassTable;
            }
            string gender = userAvatarManager.HasRoadBike() ? "road" : "timetrial";
            pacePartnerPassTable = await routeManager.GetPacePartnersAsync(Training.RouteId, gender, user);
            return pacePartnerPassTable;
        }

        private async Task OnPacePartnersChanged((int id, float wkg)[] newPacePartners)
        {
            if (newPacePartners == null)
            {
                return;
            }

            // UpdatePacePartners
            Dictionary<int, PacePartnerRider> riderLookup =
                riders.ToDictionary((r) => r.PacePartnerId);
            HashSet<int> seenIds = new HashSet<int>();
            foreach ((int id, float wkg) pp in newPacePartners)
            {
                seenIds.Add(pp.id);
                if (riderLookup.TryGetValue(pp.id, out PacePartnerRider existing))
                {
                    existing.SetNewOriginalPower(routeManager, pp.wkg);
                }
                else
                {
                    // Adds are awaited one at a time, so each add sees the riders already added
                    // for its double-partner check.
                    await AddPacePartner(pp.id, pp.wkg);
                }
            }

            // RemoveMissingPacePartners
            for (int i = riders.Count - 1; i >= 0; i--)
            {
                if (!seenIds.Contains(riders[i].PacePartnerId))
                {
                    PacePartnerRider toRemove = riders[i];
                    riders.RemoveAt(i);
                    // Training removes riders by rider Id, not by PacePartnerId.
                    Training.RemovePacePartnerRider(toRemove.Id);
                }
            }

            signalRAppStateProvider.SetPacePartners(riders);
        }

        /// <summary>
        /// With fixed power the rider is added right away. Otherwise the pass closest to the wkg
        /// must be found and downloaded first, and any failure logs and adds nothing. Either way
        /// the new rider is teleported to the main rider's current distance.
        /// </summary>
        private async Task AddPacePartner(int id, float wkg)
        {
            PacePartnerPassTable table = await GetPassTable();
            PacePartnerRiderDefinition riderDefinition = new PacePartnerRiderDefinition(id, wkg,
                user.Ftp, user.Weight, table);
            if (shouldRidersHaveFixedPower)
            {
                // The null-conditional skips the teleport when creation failed.
                AddPacePartnerRider(riderDefinition)?.TeleportTo(MainRider.RouteDistance);
                return;
            }
            PacePartnerPassMetaData passInfo = table.GetClosestPass(riderDefinition.Wkg);
            if (passInfo == null)
            {
                Log.Warn("Failed to find closest pass for pace partner with {Wkg}, out of options {WkgOptions}", 
                    riderDefinition.Wkg, 
                    String.Join(",", pacePartnerPassTable.Passes.Select((x) => $"{x.WeightedPower:0.0}")));
                return;
            }

            PacePartnerPass pass = await routeManager.FetchPacePartnerPassAsync(passInfo.TimeseriesUrl);
            if (pass == null)
            {
                Log.Warn("Failed to download pass for pace rider {Url}", passInfo.TimeseriesUrl);
                return;
            }

            // The pass is set on the definition before the rider is created from it.
            riderDefinition.SetInitialPass(pass);
            AddPacePartnerRider(riderDefinition)?.TeleportTo(MainRider.RouteDistance);
        }

        private BaseRouteTraining<RouteRider> Training { get; }
        private RouteRider MainRider => Training.MainRider;

        public void Update()
        {
            UpdatePacePartnerRiders();
        }

        private PacePartnerRider AddPacePartnerRider(PacePartnerRiderDefinition ppData)
        {
            try
            {
                // When noise is allowed and an existing rider has about the same OriginalWkg, this
                // is true and goes to the factory as applyPowerNoise. For example, riders at 2.5
                // plus a new 2.5 gives true.
                bool isDoublePacePartner =
                    canRidersHavePowerNoise &&
                    riders.Any((r) => UnityEngine.Mathf.Approximately(r.OriginalWkg, ppData.Wkg));

                PacePartnerRider pacePartnerRider =
                    PacePartnerRidersFactory.CreateRider(ppData, MainRider, assetInstanceManager,
                        isDoublePacePartner, shouldRidersHaveFixedPower);
                Training.AddPacePartnerRider(pacePartnerRider);
                riders.Add(pacePartnerRider);
                return pacePartnerRider;
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Failed to create drafting pace partner rider [ID: {ppData.Id}]");
                return null;
            }
        }

        /// <summary>
        /// Moves every rider to the main rider's new distance after a teleport.
        /// </summary>
        private void OnMainRiderTeleported(RouteDistanceModifiedData teleport)
        {
            foreach (PacePartnerRider rider in riders)
                rider.TeleportTo(teleport.NewDistance);
        }

        private void UpdatePacePartnerRiders()
        {
            if (riders.Count == 0)
                return;

            if (!Training.IsRunning)
                return;

            foreach (PacePartnerRider rider in riders)
            {
                // A rider waits only when the main rider is below the stop speed and the rider's
                // time gap to the main rider's distance is positive.
                bool shouldWait = (MainRider.Speed < MinimumMainRiderSpeedBeforeRiderStops)
                                  && rider.GetTimeGapTo(MainRider.RouteDistance) > 0;
                UpdatePacePartner(rider, shouldWait);
            }
        }

        private void UpdatePacePartner(PacePartnerRider rider, bool shouldWait)
        {
            // RealityLevel is synced every frame, even during the first 5 of training time when
            // nothing else runs.
            rider.RealityLevel = MainRider.RealityLevel;

            if (Training.GetTrainingTime() < 5)
                return;

            rider.TryStop(shouldWait);

            AdjustPacePartner(rider);
        }
        

        /// <summary>
        /// Skips riders at distance 0 or at the finish. A gap below 0.9 with a nonzero
        /// AdjustmentWkg calls AdjustUp for a negative value or AdjustDown for a positive one, then
        /// returns. Otherwise the rider is marked out of range when the gap exceeds 0.9, and
        /// AdjustDown runs once OutOfRangeTime passes 1. A gap of exactly 0.9 calls
        /// SetOutOfRange(false).
        /// </summary>
        private void AdjustPacePartner(PacePartnerRider rider)
        {
            if (rider.RouteDistance == 0 || rider.IsAtFinish)
                return;

            double mainRiderDistance = MainRider.RouteDistance;
            double timeGap = rider.GetTimeGapTo(mainRiderDistance);

            if (timeGap < 0.9f && rider.AdjustmentWkg != 0)
            {
                if (rider.AdjustmentWkg < 0)
                {
                    rider.AdjustUp(routeManager);
                }
                else
                {
                    rider.AdjustDown(routeManager);
                }

                return;
            }

            rider.SetOutOfRange(timeGap > 0.9f);

            if (rider.OutOfRangeTime > 1f)
                rider.AdjustDown(routeManager);
        }

        protected override void DoDisposeManaged()
        {
            if(Training?.MainRider != null)
                Training.MainRider.RouteDistanceModifiedAction -= OnMainRiderTeleported;
            base.DoDisposeManaged();
        }

        public void Handle(Backend.User.Settings.UserSettingsRemoteChangedMessage message)
        {
            (int id, float wkg)[] newPacePartners = message?.Data?.PacePartners;
            if (newPacePartners == null)
                return;
            // Runs without waiting, so the message handler returns before the riders change.
            OnPacePartnersChanged(newPacePartners).AsyncCall();
        }
    }
}
