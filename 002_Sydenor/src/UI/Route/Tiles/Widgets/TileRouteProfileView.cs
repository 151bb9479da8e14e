/*
 * Route profile for tiles: it draws 4-thick lines into one of two RGBA textures created in
 * Initialize, 408 by 50 or 840 by 60, and destroys both with the view.
 */
using UnityEngine;

namespace Sydenor.UI.Route.Tiles.Widgets
{
    public class TileRouteProfileView : RouteProfileView
    {
        private Texture2D textureSmall;
        private Texture2D textureLarge;

        protected override int LineThickness => 4;

        /// <summary>
        /// Width chooses the texture: 600 or less uses the small one, so 600 gives small and 601
        /// gives large. Crossing that width makes LayoutChildren draw the other texture.
        /// </summary>
        protected override Texture2D GetTexture()
        {
            return Width <= 600 ? textureSmall : textureLarge;
        }

        protected override void Initialize()
        {
            base.Initialize();

            textureSmall = new Texture2D(408, 50, TextureFormat.RGBA32, mipChain: true);
            textureLarge = new Texture2D(840, 60, TextureFormat.RGBA32, mipChain: true);
        }

        protected override void OnDestroy()
        {
            if (textureSmall != null)
            {
                Destroy(textureSmall);
            }
            if (textureLarge != null)
            {
                Destroy(textureLarge);
            }

            base.OnDestroy();
        }
    }
}
