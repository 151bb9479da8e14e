/*
 * Builds settings for an artificial rider named ETA that mirrors a real route rider.
 * CreateEtaSettings picks random skin and clothing colours and builds an avatar from a gender
 * preset that keeps the real rider's frame and wheels parts. It copies weight, route, gender and
 * FTP from the real rider. The estimated time and the reference partners' timeseries come from
 * EtaRiderData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ArApp.Bff.Model.Response;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Route.EtaRider;
using Sydenor.Backend.Training.Riders.VirtualPartner;
using Sydenor.Backend.User;
using Sydenor.UI.Common.Consts;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders.Settings
{
    public class EtaRiderSettings : ArtificialRiderSettings
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// Preset ids keyed by gender; a gender missing from this map makes the lookup in
        /// CreateEtaSettings throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<UserGender, string> Presets = new Dictionary<UserGender, string>()
        {
            {UserGender.Male, "470"},
            {UserGender.Female, "471"}
        };


        public string UserName;
        public UserGender Gender;
        public Color UserColor;
        public double Ftp;
        public string AvatarUrl;
        public RouteRider RealRider;

        /// <summary>
        /// Estimated time taken straight from EtaRiderData.
        /// </summary>
        public TimeSpan EstimeatedTime;
        /// <summary>
        /// One attribute dictionary per reference virtual partner, in the same order as the source
        /// data.
        /// </summary>
        public Dictionary<SydenorAttribute, List<double>>[] Timeseries;

        /// <summary>
        /// Starts from the preset, then replaces its frame and wheels with the real rider's parts
        /// so the ETA rider uses the same bike.
        /// </summary>
        private static UserAvatarSetup GetSetup(string presetId, Color skinColor, Color clothesColor, IAssetInstanceManager manager, RouteRider realRider)
        {
            AvatarPresetData presetData = manager.GetPresetData(presetId); 
            var setup = new UserAvatarSetupBuilder()
                .WithPreset(presetData)
                .WithChangedPart(realRider.AvatarSetup.Parts.First(p => p.Category == "frame"))
                .WithChangedPart(realRider.AvatarSetup.Parts.First(p => p.Category == "wheels"))
                .Build();

            // Colours are applied after Build, so they replace the preset's own colours.
            setup.OverrideColors(skinColor.ToUnityColorString(), clothesColor.ToUnityColorString());
            return setup;
        }

        public static EtaRiderSettings CreateEtaSettings(RouteRider realRider, EtaRiderData etaData, IAssetInstanceManager assetInstanceManager)
        {
            // The upper bound of Next is exclusive, so the index stays within the colour arrays.
            var skinColor = Colors.SkinColors[random.Next(0, Colors.SkinColors.Length)];
            var clothesColor = Colors.RiderColors[random.Next(0, Colors.RiderColors.Length)];
            var setup = GetSetup(Presets[realRider.Gender], skinColor, clothesColor, assetInstanceManager, realRider);
            var settings = new EtaRiderSettings()
            {
                Weight = realRider.Weight,
                BikePhysicalModelProperties = setup.GetBikePropertiesFromSetup(assetInstanceManager),
                Route = realRider.Route,
                Gender = realRider.Gender,
                UserColor = clothesColor,
                AvatarSetup = setup,
                Ftp = realRider.Ftp,
                UserName = "ETA",
                RealRider = realRider,
                EstimeatedTime = etaData.EstimatedTime,
                Timeseries = etaData.ReferenceVirtualPartner.Select(x => VirtualPartnerManager.ConvertToSydenorAttributeDictionary(x.Timeseries)).ToArray()
            };

            return settings;
        }
    }
}
