/*
 * Draws a loading-skeleton tile with no background of its own. A diagonal gradient texture is
 * stretched over the whole tile and kept above the other children.
 */
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using UnityEngine;

namespace Sydenor.UI.Common.Tiles
{
    public class PlaceholderTileView : BaseTileView
    {
        /// <summary>
        /// All instances share this texture. LoadingGradientTexture creates it on first access and
        /// reuses it afterwards.
        /// </summary>
        private static Texture2D loadingGradient;

        protected override bool ShowBackground => false;

        protected UIRawImageView loadingOverlay;

        protected Texture2D LoadingGradientTexture => loadingGradient ??=
            Graphics2DUtils.CreateLinearGradientTexture(840, 556,
                new Vector2(84f, 556f), new Vector2(932.4f, 161.24f),
                new[] { Colors.Design3.LoadingSkeleton1, Colors.Design3.LoadingSkeleton2, Colors.Design3.LoadingSkeleton1 });

        protected override void Initialize()
        {
            base.Initialize();
            
            loadingOverlay = UIRect.Create<UIRawImageView>(transform);
            loadingOverlay.name = nameof(loadingOverlay);
            loadingOverlay.Texture = LoadingGradientTexture;
            loadingOverlay.Active = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            LayoutLoadingOverlay();
        }

        protected void LayoutLoadingOverlay()
        {
            // The overlay becomes the last sibling on every layout pass, so it renders on top of
            // any children the base tile added.
            loadingOverlay.SetAsLastSibling();
            loadingOverlay.Width = Width;
            loadingOverlay.Height = Height;
            loadingOverlay.Left = 0;
            loadingOverlay.Top = 0;
        }
    }
}
