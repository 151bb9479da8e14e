/*
 * Builds three tutorial riders from the first three pace-partner avatar entries. All three use the
 * main rider's FTP, weight, route and route speed limit. Only the avatar entry and the default
 * cadence differ: 83, 80 and 78. Each avatar's gender and colours are passed to
 * PacePartnerRidersFactory.GetSetup, and the setup it returns also provides the bike's physical
 * model properties.
 */
using System.Collections.Generic;
using Sydenor.Backend.AR.Avatar;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.User;
using Sydenor.UI.Training.PacePartnerRiders;
using PeldaRia.Trajectories;
using UnityEngine;

namespace Sydenor.UI.Training.TutorialRiders
{
	public static class TutorialRidersFactory
	{
		/// <summary>
		/// Relative path placed in front of each avatar file name to form AvatarUrl.
		/// </summary>
		private const string AvatarUrlPath = "Images/Design3/PacePartners";

		public static List<TutorialRider> CreateTutorialRiders(
			double mainRiderFtp,
			double mainRiderWeight,
			Trajectory route,
			IRouteMaxSpeed routeMaxSpeed,
			IAssetInstanceManager assetInstanceManager,
			RouteRider mainRider)
		{
			// AvailableAvatars must hold at least three entries, because indices 0 to 2 are read.
			var avatarArray = PacePartnerRidersFactory.AvailableAvatars[0];
			var avatar = avatarArray.avatarFile;
			var name = avatarArray.name;
			var gender = avatarArray.gender;
			var color = avatarArray.skinColor;
			var color2 = avatarArray.clothesColor;
			// The setup is built from the main rider together with this avatar's gender, skin
			// colour and clothes colour.
			var pace = PacePartnerRidersFactory.GetSetup(assetInstanceManager, mainRider, gender, color, color2);
			var rider1 = new TutorialRider(new TutorialRiderSettings()
			{
				UserName = name,
				Gender = gender,
				Ftp = mainRiderFtp,
				Weight = mainRiderWeight,
				DefaultCadence = 83,
				Route = route,
				RouteMaxSpeed = routeMaxSpeed,
				AvatarSetup = pace,
				BikePhysicalModelProperties = pace.GetBikePropertiesFromSetup(assetInstanceManager),
				AvatarUrl = $"{AvatarUrlPath}/{avatar}"
			});

			avatarArray = PacePartnerRidersFactory.AvailableAvatars[1];
			avatar = avatarArray.avatarFile;
			name = avatarArray.name;
			gender = avatarArray.gender;
			color = avatarArray.skinColor;
			color2 = avatarArray.clothesColor;
			pace = PacePartnerRidersFactory.GetSetup(assetInstanceManager, mainRider, gender, color, color2);
			var rider2 = new TutorialRider(new TutorialRiderSettings()
			{
				UserName = name,
				Gender = gender,
				Ftp = mainRiderFtp,
				Weight = mainRiderWeight,
				DefaultCadence = 80,
				Route = route,
				RouteMaxSpeed = routeMaxSpeed,
				AvatarSetup = pace,
				BikePhysicalModelProperties = pace.GetBikePropertiesFromSetup(assetInstanceManager),
				AvatarUrl = $"{AvatarUrlPath}/{avatar}"
			});

			avatarArray = PacePartnerRidersFactory.AvailableAvatars[2];
			avatar = avatarArray.avatarFile;
			name = avatarArray.name;
			gender = avatarArray.gender;
			color = avatarArray.skinColor;
			color2 = avatarArray.clothesColor;
			pace = PacePartnerRidersFactory.GetSetup(assetInstanceManager, mainRider, gender, color, color2);
			var rider3 = new TutorialRider(new TutorialRiderSettings()
			{
				UserName = name,
				Gender = gender,
				Ftp = mainRiderFtp,
				DefaultCadence = 78,
				Weight = mainRiderWeight,
				Route = route,
				RouteMaxSpeed = routeMaxSpeed,
				AvatarSetup = pace,
				BikePhysicalModelProperties = pace.GetBikePropertiesFromSetup(assetInstanceManager),
				AvatarUrl = $"{AvatarUrlPath}/{avatar}"
			});

			// The list order decides which rider ToggleTutorialDraftingRider picks for drafting:
			// it takes the first one, whose default cadence is 83.
			return new List<TutorialRider>() { rider1, rider2, rider3, };
		}
	}
}
