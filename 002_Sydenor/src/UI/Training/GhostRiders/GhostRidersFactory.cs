/*
 * Builds ghost riders and their avatar setups from a fixed roster of eleven characters or from
 * three tutorial characters. Every ghost copies the main rider's FTP, weight, route and route
 * speed limit, so they differ only in look and default cadence. Roster riders get a random skin
 * and rider color on their gender's preset and carry over the main rider's frame and wheels.
 * Tutorial riders use fixed presets and colors. All avatar setups go through GetSetup, which loads
 * a preset, builds the setup and overrides its colors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using PeldaRia.Trajectories;
using Sydenor.Backend.Training.Physics;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.Training.GhostRiders;
using Sydenor.UI.Common.Consts;
using UnityEngine;

namespace Sydenor.UI.Training.GhostRiders
{
    public static class GhostRidersFactory
    {
        /// <summary>
        /// Maps a tutorial character name to its avatar preset id; any other name gives null.
        /// </summary>
        private static string TutorialPresetId(string name) => name switch
            {
                "Lauren" => "6",
                "Frank" => "27",
                "David" => "45",
                _ => null
            }
            ;

        /// <summary>
        /// Shared by CreateRiders and CreateRider for cadence, skin color and rider color picks.
        /// </summary>
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// Order matters: CreateRiders hands out characters by index, so the Nth ghost a caller
        /// asks for is always this list's Nth entry.
        /// </summary>
        private static readonly List<(string, UserGender)> Characters = new List<(string, UserGender)>
        {
            ("Adam", UserGender.Male),
            ("Tina", UserGender.Female),
            ("Dan", UserGender.Male),
            ("Lauren", UserGender.Female),
            ("Simon", UserGender.Male),
            ("Mia", UserGender.Female),
            ("Frank", UserGender.Male),
            ("Emily", UserGender.Female),
            ("Henry", UserGender.Male),
            ("Olivia", UserGender.Female),
            ("David", UserGender.Male)
        };

        /// <summary>
        /// Returns the characters from index from up to but not including to, with both clamped
        /// into the roster. For example, 9 to 20 gives the last two, and a to below from gives an
        /// empty list. Each rider gets a cadence from 70 to 89, since Next excludes its upper
        /// bound.
        /// </summary>
        public static List<GhostRider> CreateRiders(double mainRiderFtp, double mainRiderWeight, Trajectory route,
            IRouteMaxSpeed routeMaxSpeed, int @from, int to, UserAvatarSetup mainRiderAvatarSetup,
            IAssetInstanceManager assetInstanceManager, IUserAvatarManager userAvatarManager)
        {
            return Characters
                .GetRange(Mathf.Clamp(from, 0, Characters.Count), Mathf.Clamp(to, Mathf.Clamp(from, 0, Characters.Count), Characters.Count) - Mathf.Clamp(from, 0, Characters.Count))
                .Select(rider => CreateRider(rider.Item1, rider.Item2, mainRiderFtp, mainRiderWeight, random.Next(70, 90), route, routeMaxSpeed, mainRiderAvatarSetup,
                    assetInstanceManager, userAvatarManager))
                .ToList();
        }

        /// <summary>
        /// These riders match the main rider's FTP and weight but have fixed cadences of 83, 80 and
        /// 78. Their bike physics come from their own preset setups, not from the main rider's.
        /// </summary>
        public static List<GhostRider> CreateTutorialRiders(double mainRiderFtp, double mainRiderWeight,
            Trajectory route, IRouteMaxSpeed routeMaxSpeed, IAssetInstanceManager assetInstanceManager)
        {
            // Lauren
            var avatarSetup = GetSetup(TutorialPresetId("Lauren"), Colors.SkinSand, Colors.Yellow,
                assetInstanceManager);

            var lauren = new GhostRider(new GhostRiderSettings
            {
                UserName = "Lauren",
                Gender = UserGender.Female,
                UserColor = Colors.Yellow,
                Ftp = mainRiderFtp,
                DefaultCadence = 83,
                Weight = mainRiderWeight,
                Route = route,
                RouteMaxSpeed = routeMaxSpeed,
                AvatarSetup = avatarSetup,
                BikePhysicalModelProperties = avatarSetup.GetBikePropertiesFromSetup(
                    assetInstanceManager)
            });

            // Frank
            avatarSetup = GetSetup(TutorialPresetId("Frank"), Colors.SkinWarmBeige, Colors.Purple,
                assetInstanceManager);
            var frank = new GhostRider(new GhostRiderSettings
            {
                UserName = "Frank",
                Gender = UserGender.Male,
                UserColor = Colors.Purple,
                Ftp = mainRiderFtp,
                DefaultCadence = 80,
                Weight = mainRiderWeight,
                Route = route,
                RouteMaxSpeed = routeMaxSpeed,
                AvatarSetup = avatarSetup,
                BikePhysicalModelProperties =
                    avatarSetup.GetBikePropertiesFromSetup(assetInstanceManager)
            });

            // David
            avatarSetup = GetSetup(TutorialPresetId("David"), Colors.SkinSand, Colors.Yellow,
                assetInstanceManager);
            var david = new GhostRider(new GhostRiderSettings
            {
                UserName = "David",
                Gender = UserGender.Male,
                UserColor = Colors.Yellow,
                Ftp = mainRiderFtp,
                DefaultCadence = 78,
                Weight = mainRiderWeight,
                Route = route,
                RouteMaxSpeed = routeMaxSpeed,
                AvatarSetup = avatarSetup,
                BikePhysicalModelProperties =
                    avatarSetup.GetBikePropertiesFromSetup(assetInstanceManager)
            });

            return new List<GhostRider> { lauren, frank, david };
        }

        private static GhostRider CreateRider(string name, UserGender gender, double mainRiderFtp,
            double mainRiderWeight, int cadence, Trajectory route, IRouteMaxSpeed routeMaxSpeed, 
            UserAvatarSetup mainRiderAvatarSetup, IAssetInstanceManager assetInstanceManager, 
            IUserAvatarManager userAvatarManager)
        {
            // Skin and rider colors are drawn independently, so two roster ghosts can share a
            // color.
            var skinColor = Colors.SkinColors[random.Next(0, Colors.SkinColors.Length)];
            var riderColor = Colors.RiderColors[random.Next(0, Colors.RiderColors.Length)];
            var avatarSetup = GetSetup(GhostRidersConstants.Presets[gender], skinColor, riderColor,
                assetInstanceManager);
            // Bike physics come from the main rider's setup rather than the ghost's, so every
            // roster ghost rides with the main rider's bike model properties.
            var bikePhysicalModelProperties = mainRiderAvatarSetup.GetBikePropertiesFromSetup(assetInstanceManager);
            
            // The ghost's frame and wheels are swapped for gendered versions of the main rider's
            // parts. If the main rider has no part in a category, FirstOrDefault gives null and
            // that category is left alone. The swap is not awaited, so it can land on the setup
            // after the rider is returned.
            CheckAndReplaceAvatarPart(avatarSetup, mainRiderAvatarSetup.Parts.FirstOrDefault(p=> p.Category == "frame"), userAvatarManager);
            CheckAndReplaceAvatarPart(avatarSetup, mainRiderAvatarSetup.Parts.FirstOrDefault(p=> p.Category == "wheels"), userAvatarManager);
            
            return new GhostRider(new GhostRiderSettings
            {
                UserName = name,
                Gender = gender,
                UserColor = riderColor,
                Ftp = mainRiderFtp,
                DefaultCadence = cadence,
                Weight = mainRiderWeight,
                Route = route,
                RouteMaxSpeed = routeMaxSpeed,
                AvatarSetup = avatarSetup,
                BikePhysicalModelProperties = bikePhysicalModelProperties
            });
        }

        /// <summary>
        /// Leaves the setup unchanged when any argument is null or no version of the part exists
        /// for the avatar's gender; otherwise the main rider's part color carries over to the
        /// gendered part.
        /// </summary>
        private static async void CheckAndReplaceAvatarPart(UserAvatarSetup setup, 
            AvatarPart part, IUserAvatarManager userAvatarManager)
        {
            if (setup is null || part is null || userAvatarManager is null)
            {
                return;
            }
            
            // Gender is read from the ghost's own setup so that the substituted part fits that
            // avatar.
            var gender = await userAvatarManager.GetGenderFromAvatarSetup(setup);
            var genderedPart = await userAvatarManager.GetAvatarPartForGender(part.Id,gender);

            if (genderedPart is null)
            {
                return;
            }

            genderedPart.Color = part.Color;
            // Any existing entry with the same id or category is removed before the gendered version is added,
            // so the part does not appear twice.
            setup.Parts.RemoveAll(p => p.Id == part.Id || p.Category == part.Category);
            setup.Parts.Add(genderedPart);
        }

        /// <summary>
        /// Loads the preset data from the asset manager, builds a setup from it and overrides skin
        /// and clothes colors as Unity color strings.
        /// </summary>
        private static UserAvatarSetup GetSetup(string presetId, Color skinColor, Color clothesColor,
            IAssetInstanceManager manager)
        {
            var avatar = manager.GetPresetData(presetId);
            var setup = new UserAvatarSetupBuilder().WithPreset(avatar).Build();
            setup.OverrideColors(skinColor.ToUnityColorString(), clothesColor.ToUnityColorString());
            return setup;
        }
    }
}
