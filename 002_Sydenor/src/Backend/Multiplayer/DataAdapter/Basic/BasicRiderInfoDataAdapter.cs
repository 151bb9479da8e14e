/*
 * Keeps the room's remote riders in a dictionary keyed by network peer id and raises events when
 * riders appear, change or go away. Incoming rider info does one of three things: it updates the
 * rider for that peer id, moves a rider found by Firebase uid to the new peer id, or creates a new
 * NetRider from the info and the controller settings. A periodic call to RemoveInactiveUsers drops
 * riders whose last network update is older than the timeout. Every removal path goes through one
 * helper, so RiderRemoved fires at most once per rider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MPCommon.Messages;
using Sydenor.Backend.Network;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;

namespace Sydenor.Backend.Multiplayer.DataAdapter.Basic
{
    /// <summary>
    /// The net riders of the room by peer id, made and updated from rider info. A rider that sent
    /// nothing for InactiveUpdatePeriods update periods is removed.
    /// </summary>
    public class BasicRiderInfoDataAdapter : IRiderInfoDataAdapter
    {
        /// <summary>
        /// Multiplied by the update period; with a 500 ms period, 20 periods give a 10 second
        /// timeout.
        /// </summary>
        private const int InactiveUpdatePeriods = 20;

        private readonly NetworkControllerSetting settings;
        private readonly TimeSpan inactiveTimeout;
        private readonly bool showRealName;
        private readonly Dictionary<int, NetRider> riders = new Dictionary<int, NetRider>();

        public BasicRiderInfoDataAdapter(NetworkControllerSetting settings, NetworkRuntimeDataUpdatePeriod updatePeriod, bool showRealName)
        {
            this.settings = settings;
            this.showRealName = showRealName;
            // Scaled in ticks, so the timeout is an exact whole multiple of the period.
            inactiveTimeout = TimeSpan.FromTicks(updatePeriod.Period.Ticks * InactiveUpdatePeriods);
        }

        public event Action<NetRider> RiderUpdated;
        public event Action<int, NetRider> RiderAdded;
        public event Action<NetRider> RiderRemoved;

        public int RidersCount => riders.Count;

        public bool HasData { get; private set; }

        public void AddOrUpdateRiderInfo(RiderInfo info)
        {
            // Set by any received info, even one that only creates a rider, and never reset here.
            HasData = true;
            if (!riders.TryGetValue(info.Id, out var rider))
            {
                // A rider who joined again under a new peer id keeps its net rider.
                rider = riders.Values.FirstOrDefault(r => r.FirebaseUid == info.FirebaseUid);
                if (rider != null)
                {
                    // The old key is removed first, so the dictionary never holds the same rider
                    // under two peer ids.
                    riders.Remove(rider.PeerId);
                    rider.UpdatePeerId(info.Id);
                    riders[info.Id] = rider;
                }
            }

            if (rider != null)
            {
                // Existing and rebound riders raise RiderUpdated, never RiderAdded.
                rider.UpdateWithNetworkInfo(info, showRealName);
                RiderUpdated?.Invoke(rider);
                return;
            }

            // A new rider takes its route, speed limit and forced preset ids from the shared
            // settings and everything else from the info; any gender other than Male maps to
            // Female.
            rider = new NetRider(new NetRiderSettings
            {
                PeerId = info.Id,
                FirebaseUid = info.FirebaseUid,
                Route = settings.Trajectory,
                RouteMaxSpeed = settings.RouteMaxSpeed,
                Weight = info.Weight,
                RiderGender = info.Gender == RiderGender.Male ? UserGender.Male : UserGender.Female,
                AvatarSetup = info.AvatarInfo.ToAvatarSetup(),
                ForceMalePresetId = settings.ForceMalePresetId,
                ForceFemalePresetId = settings.ForceFemalePresetId,
                RealityLevel = info.ToRealityLevel(),
                TrainerType = info.TrainerType.ToNetRiderTrainerType(),
                RideMode = info.RideMode.ToNetRiderRideMode(),
            });
            // Applied after construction just as for existing riders, so the shown name follows
            // showRealName.
            rider.UpdateWithNetworkInfo(info, showRealName);
            riders[info.Id] = rider;
            RiderAdded?.Invoke(info.Id, rider);
        }

        public bool RemoveInactiveUsers()
        {
            // Collected into a list first, because Remove changes the dictionary being enumerated.
            var inactive = riders.Values.Where(r => r.TimeSinceLastNetworkUpdate > inactiveTimeout).ToList();
            foreach (var rider in inactive)
                Remove(rider);
            return inactive.Count > 0;
        }

        public NetRider GetRider(int id) => riders.TryGetValue(id, out var rider) ? rider : null;

        public void OnRiderDisconnected(NetRider netRider) => Remove(netRider);

        public void ForceRemoveAll()
        {
            foreach (var rider in riders.Values.ToList())
                Remove(rider);
        }

        public string GetFirebaseUidByPeerId(int peerId) => GetRider(peerId)?.FirebaseUid;

        public bool TryGetFirebaseUidByPeerId(int peerId, out string firebaseUid)
        {
            firebaseUid = GetFirebaseUidByPeerId(peerId);
            return firebaseUid != null;
        }

        private void Remove(NetRider rider)
        {
            // The event is raised only when the peer id was still present, so removing the same
            // rider twice is silent.
            if (riders.Remove(rider.PeerId))
                RiderRemoved?.Invoke(rider);
        }

        public void Dispose()
        {
            // Clears without raising RiderRemoved, unlike ForceRemoveAll.
            riders.Clear();
        }
    }
}
