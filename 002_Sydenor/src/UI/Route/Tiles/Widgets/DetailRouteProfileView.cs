/*
 * Route profile for the detail screen: it draws 6-thick lines into one 1704 by 168 RGBA texture,
 * which is created in Initialize, returned by GetTexture and destroyed with the view.
 */
using UnityEngine;

namespace Sydenor.UI.Route.Tiles.Widgets
{
	public class DetailRouteProfileView : RouteProfileView
	{
		private Texture2D texture;

		protected override int LineThickness => 6;

		protected override Texture2D GetTexture() => texture;

		protected override void Initialize()
		{
			base.Initialize();

			texture = new Texture2D(1704, 168, TextureFormat.RGBA32, mipChain: true);
		}

		protected override void OnDestroy()
		{
			if (texture != null)
			{
				Destroy(texture);
			}

			base.OnDestroy();
		}
	}
}
