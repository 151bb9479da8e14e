/*
 * Route version of the ride-next tile. It sets the thumbnail and the upper-case name, and draws a
 * profile texture from the route's simplified geometry points and ascended meters. It adds rider,
 * resolution and official tags, plus length, climb, time and coin attributes. The overlay appears
 * only on Again tiles.
 */
using Sydenor.Backend.Route.Model;
using static Sydenor.UI.Common.Consts.Colors;
using Sydenor.UI.Route.Content;
using Sydenor.UI.Route.Tiles.Utils;
using Sydenor.UI.UIToolkit.Common.Elements;
using Sydenor.UI.UIToolkit.Common.Elements.Image;
using Sydenor.UI.UIToolkit.Common.Elements.Utils;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace Sydenor.UI.UIToolkit.RideNext
{
	public class RouteRideNextTile : RideNextTile
	{
		private readonly VisualElement profile;

		public RouteRideNextTile(VisualElement root, RouteTileViewModel data, string challengeBadgeUrl, RideNextButtonType buttonType) : base(root, challengeBadgeUrl, buttonType)
		{
			var image = tile.AssertQ<RemoteImage>("Image");
			profile = image.AssertQ("Profile");
			var overlay = image.AssertQ("Overlay");

			title.text = data.Name?.ToUpperInvariant();
			image.Url = data.Thumbnail;
			
			overlay.SetDisplay(buttonType == RideNextButtonType.Again);
			// Progress is 1 for Normal tiles and 0 for Recommended and Again tiles, and is handed
			// to the colour provider along with the two colours.
			GenerateProfile(data, buttonType == RideNextButtonType.Normal ? 1 : 0);

			AddTags(data);

			var formatter = new RouteTileFormatter(data);
			AddAttribute(formatter.Length);
			AddAttribute(formatter.UpClimb);
			AddAttribute(formatter.EstimatedTime);
			AddAttribute(formatter.Coins);
		}

		private void GenerateProfile(RouteTileViewModel data, float progress)
		{
			var width = 408;
			var height = 48;
			var colorProvider = new TileRouteProfileGenerator.DefaultColorProvider(Design3.NonContextual.JonquilYellow.Default, Design3.NonContextual.ElectricIndigo.Default, progress);
			// A new 408 by 48 RGBA texture with mipmaps is created on every call and assigned as
			// the profile background.
			var texture = new Texture2D(width, height, TextureFormat.RGBA32, true);
			TileRouteProfileGenerator.CreateProfileTexture(texture, 4, data.SimplifiedGeometryPoints, data.AscendedMeters, colorProvider);
			profile.style.backgroundImage = texture;
		}

		public void AddTags(RouteTileViewModel data)
		{
			var ridersCount = data.OnlineRidersCount.ToString();
			// The count tag appears only when at least one rider is online.
			if (data.OnlineRidersCount > 0)
				AddTag(ridersCount, Design3.Semantic.Positive800, Design3.Text.OnColor, "Images/Design3/Tiles/icon-user-bigger", Design3.Icon.OnColor);

			if (data.Flags.Contains("ar"))
				AddTag("AR");
			// Only the highest resolution flag gets a tag: a route flagged both 4k and hd shows
			// just 4K.
			if (data.Flags.Contains("4k"))
				AddTag("4K");
			else if (data.Flags.Contains("2k"))
				AddTag("2K");
			else if (data.Flags.Contains("hd"))
				AddTag("HD");

			// Official content gets an icon-only tag with no text.
			if (data.IsOfficialContent)
				AddTag(null, Design3.NonContextual.JonquilYellow.Default, null, "Images/Design3/RouteDetail/icon-official", Design3.Background.Canvas);
		}
	}
}
