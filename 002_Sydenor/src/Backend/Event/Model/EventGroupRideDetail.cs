/*
 * Builds group ride event details, always in magnet mode, and optionally derives virtual leader
 * settings from a time series and the leader data. Without a time series, VirtualLeaderSetting
 * stays null.
 */
using System.Collections.Generic;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Utils;
using PeldaRia.Utils;

namespace Sydenor.Backend.Event.Model {
    public class EventGroupRideDetail : EventDetail {
        public const int MagnetModeTeleportGapDefault = 60;
        public GroupRideMode Mode { get; }
        public VirtualRiderSettings VirtualLeaderSetting { get; }
        public string LeaderId { get; }

        public EventGroupRideDetail(EventGroupRideDetailContractData container,
            Dictionary<SydenorAttribute, List<double>> timeSeries = null) : base(container) {
            // The mode is fixed here and is not read from the contract.
            Mode = GroupRideMode.Magnet;
            // LeaderId is null when the contract has no virtual leader data.
            LeaderId = container.VirtualLeaderData?.FirebaseUid;
            // A null or empty time series returns early, leaving VirtualLeaderSetting null.
            if (timeSeries.IsNullOrEmpty())
                return;
            
            VirtualLeaderSetting = VirtualRiderSettings.DefaultVirtualLeaderSettings(timeSeries);
            // When there is no leader data or the leader has no
            // uid, the default settings are kept.
            if (LeaderId.IsNullOrEmpty())
                return;
            
            // Reaching this point means LeaderId is non-empty, so VirtualLeaderData is not null.
            VirtualLeaderSetting.Gender = container.VirtualLeaderData.Gender.ToSydenorGender();
            VirtualLeaderSetting.Weight = container.VirtualLeaderData.Weight;
            VirtualLeaderSetting.Ftp = container.VirtualLeaderData.Ftp;
            VirtualLeaderSetting.AvatarUrl = container.VirtualLeaderData.AvatarUrl;
            // The leader's first name is used when present; otherwise the display name falls back
            // to the user name.
            VirtualLeaderSetting.UserName = container.VirtualLeaderData.FirstName.IsNullOrEmpty()
                ? container.VirtualLeaderData.UserName
                : container.VirtualLeaderData.FirstName;
            VirtualLeaderSetting.FirebaseUId = container.VirtualLeaderData.FirebaseUid;
        }
    }
}
