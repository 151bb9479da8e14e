/*
 * Builds a VirtualRider by copying a VirtualPartnerRiderDefinition's identity, time series, FTP,
 * weight and avatar into VirtualRiderSettings, with the route supplied separately. Unlike pace
 * partners, the avatar setup is taken straight from the definition.
 */
using PeldaRia.Trajectories;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;

namespace Sydenor.UI.Training.PacePartnerRiders
{
    public static class VirtualPartnerRidersFactory
    {
        public static VirtualRider CreateRider(VirtualPartnerRiderDefinition data, Trajectory route,
            IAssetInstanceManager assetInstanceManager)
        {
            // Bike physics are derived from the definition's own avatar setup, not from a main
            // rider.
            var settings = new VirtualRiderSettings
            {
                RiderType = data.RiderType,
                UserName = data.UserName,
                FirebaseUId = data.FirebaseUid,
                Gender = data.Gender,
                AvatarUrl = data.AvatarUrl,
                TimeSeries = data.TimeSeries,
                Route = route,
                Ftp = data.Ftp,
                Weight = data.Weight,
                AvatarSetup = data.AvatarSetup,
                BikePhysicalModelProperties = data.AvatarSetup.GetBikePropertiesFromSetup(assetInstanceManager),
            };
            return new VirtualRider(settings);
        }
    }
}
