/*
 * Turns a pace partner definition into a PacePartnerRider. The rider's look comes from a fixed
 * list of ten avatar entries, chosen by id modulo the list size. The avatar setup starts from a
 * gender preset and takes only the frame and wheels parts from the main rider, then overrides the
 * skin and clothes colors. Route, max speed, starting speed and bike physics come from the main
 * rider. The preset id depends on the build config and gender, with default presets used when it
 * is missing or its gender does not match.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using PeldaRia.Logging;
using PeldaRia.Configurations;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Route.PacePartner.Model;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using UnityEngine;
using Colors = Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.Training.PacePartnerRiders
{
    public static class PacePartnerRidersFactory
    {
        /// <summary>
        /// Clothes colors repeat every five entries, so entries five apart differ only in file,
        /// name and gender.
        /// </summary>
        public static readonly List<(string avatarFile, string name, UserGender gender, Color skinColor, Color clothesColor)>
            AvailableAvatars = new List<(string avatarFile, string name, UserGender gender, Color skinColor, Color clothesColor)>()
        {
            ("pp-1", "Emma", UserGender.Female, Colors.SkinColors[0], new Color32(200, 44, 245, 255)),
            ("pp-2", "Will", UserGender.Male, Colors.SkinColors[0], new Color32(79, 170, 255, 255)),
            ("pp-3", "Anna", UserGender.Female, Colors.SkinColors[0], new Color32(209, 22, 56, 255)),
            ("pp-4", "Peter", UserGender.Male, Colors.SkinColors[0], new Color32(52, 212, 156, 255)),
            ("pp-5", "Sara", UserGender.Female, Colors.SkinColors[0], new Color32(252, 205, 0, 255)),
            ("pp-6", "Tom", UserGender.Male, Colors.SkinColors[0], new Color32(200, 44, 245, 255)),
            ("pp-7", "Kate", UserGender.Female, Colors.SkinColors[0], new Color32(79, 170, 255, 255)),
            ("pp-8", "Alex", UserGender.Male, Colors.SkinColors[0], new Color32(209, 22, 56, 255)),
            ("pp-9", "Lucy", UserGender.Female, Colors.SkinColors[0], new Color32(52, 212, 156, 255)),
            ("pp-10", "Ben", UserGender.Male,  Colors.SkinColors[0], new Color32(252, 205, 0, 255)),
        };

        /// <summary>
        /// Static initializers run in text order, so AvailableAvatars is filled before this count
        /// is read.
        /// </summary>
        public static int MaxCount { get; } = AvailableAvatars.Count;
        private const string AvatarUrlPath = "Images/Design3/PacePartners";

        /// <summary>
        /// Index 12 gives 12 % 10 = 2, which is "pp-3". A negative index stays negative under % and
        /// throws.
        /// </summary>
        public static (string avatarUrl, string name) GetProfileData(int index)
        {
            (string avatarFile, string name, _, _, _) = AvailableAvatars[index % MaxCount];
            string avatarUrl = $"{AvatarUrlPath}/{avatarFile}";
            return (avatarUrl: avatarUrl, name: name);
        }

        public static PacePartnerRider CreateRider(PacePartnerRiderDefinition pacePartnerData, RouteRider mainRider,
            IAssetInstanceManager assetInstanceManager, bool applyPowerNoise, bool useFixedPower)
        {
            // Uses the same modulo mapping as GetProfileData, so a rider and its profile data show
            // the same avatar for the same id.
            int presetIndex = pacePartnerData.Id % MaxCount;
            (string avatarFile, string name, UserGender gender, Color skinColor, Color clothesColor) = AvailableAvatars[presetIndex];
            string avatarUrl = $"{AvatarUrlPath}/{avatarFile}";

            // Speed, route and route max speed come from the main rider, so the partner starts in
            // step with it. Weight comes from the definition.
            PacePartnerRiderSettings data = new PacePartnerRiderSettings()
            {
                UserName = name,
                Gender = gender,
                AvatarUrl = avatarUrl,
                AvatarSetup = GetSetup(assetInstanceManager, mainRider, gender, skinColor, clothesColor),
                Weight = pacePartnerData.Weight,
                Route = mainRider.Route,
                RouteMaxSpeed = mainRider.RouteMaxSpeed,
                PacePartner = pacePartnerData,
                ApplyPowerNoise = applyPowerNoise,
                InitialSpeed = mainRider.Speed,
                UseFixedPower = useFixedPower,
                BikePhysicalModelProperties = mainRider.AvatarSetup.GetBikePropertiesFromSetup(assetInstanceManager),
            };

            return new PacePartnerRider(data);
        }

        public static UserAvatarSetup GetSetup(IAssetInstanceManager assetManager, RouteRider mainRider, UserGender gender, Color skinColor, Color clothesColor)
        {
            AvatarPresetData preset = GetPresetData(assetManager, gender);
            // Only frame and wheels parts are taken from the main rider; everything else comes
            // from the preset.
            List<AvatarPart> parts = mainRider.AvatarSetup.Parts
                .Where((p) => p.Category is "frame" or "wheels")
                .ToList();

            UserAvatarSetup setup = new UserAvatarSetupBuilder()
                .WithPreset(preset)
                .WithChangedParts(parts)
                .Build();
            setup.OverrideColors(skinColor.ToUnityColorString(), clothesColor.ToUnityColorString());
            return setup;
        }

        private static AvatarPresetData GetPresetData(IAssetInstanceManager manager, UserGender gender)
        {
            // The preset id depends on the build config and the gender.
            string presetId = BuildConfig.GetInstance().IsDebug ? (gender == UserGender.Male ? "1320" : "1321") : (gender == UserGender.Male ? "352060" : "352061");
            AvatarPresetData presetData = manager.GetPresetData(presetId);

            if (presetData == null)
            {
                SydenorLogger.GetLogger().Once(presetId)?.Warn("Pace partner preset {PresetId} is not available, using default", presetId);
                // The fallback is not checked again and may be null.
                presetData = manager.GetPresetData(gender == UserGender.Male ? "488" : "489");
            }

            UserGender presetGender = (presetData?.Gender).ConvertGender();
            if (presetGender != gender)
            {
                SydenorLogger.GetLogger().Once(presetId)?.Warn(
                    "Pace partner preset {PresetId} for {Gender} is for wrong gender {PresetGender}, using default",
                    presetId, gender, presetGender);
                // This uses the same fallback ids as the missing-preset case above.
                presetData = manager.GetPresetData(gender == UserGender.Male ? "488" : "489");
            }

            return presetData;
        }
    }
}
