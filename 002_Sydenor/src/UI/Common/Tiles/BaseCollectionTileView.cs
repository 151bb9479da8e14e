/*
 * Turns the base tile into a collection card with a transparent background, an offset gradient
 * shadow, a collection icon, name and count labels, and an empty-state overlay that also blocks
 * clicks. Initialize builds these children and shares one lazily built shadow texture across
 * instances. LayoutChildren adds shadow and empty-view placement to the base layout, and
 * LayoutBackground keeps the base layout but replaces its fill color with clear.
 */
using UnityEngine;
using UnityEngine.UI;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles.Widgets;
using TMPro;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using PeldaRia.Utils.Drawing;

namespace Sydenor.UI.Common.Tiles
{
    public class BaseCollectionTileView : BaseTileView
    {
        protected const float InsetVertical = 24;
        protected const float InsetHorizontal = 16;
        protected const float Spacing = 8;
        protected const float NormalIconSize = 28;

        protected CollectionEmptyView emptyView;
        protected CollectionIcon collectionIcon;
        protected UILabel collectionLabel;
        protected UILabel countLabel;
        protected UIRawImageView shadow;
        
        /// <summary>
        /// Shared by every collection tile and created once by InitTextures.
        /// </summary>
        private static Texture2D shadowGradientTexture = null;

        /// <summary>
        /// Zero margin lets the base gradient cover the full tile height.
        /// </summary>
        protected override float BackgroundBottomMargin => 0;

        /// <summary>
        /// Clicks are ignored while the empty view is showing.
        /// </summary>
        public override void OnClicked()
        {
            if (!emptyView.Active)
            {
                base.OnClicked();
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            InitTextures();

            // Turned off after the base enables it, since the shadow is shifted 12 right of a
            // full-width box and would otherwise be cut at the tile edge.
            MaskChildren = false;

            shadow = Create<UIRawImageView>(transform, "shadow");
            shadow.Texture = shadowGradientTexture;

            collectionIcon = Create<CollectionIcon>(transform, "collectionIcon");
            collectionIcon.Size = new Vector2(NormalIconSize, NormalIconSize);
            collectionIcon.Active = false;

            collectionLabel = LabelFactory.Design3.Create(transform, "collectionLabel", LabelStyles.Display32, Colors.Design3.Text.Default);
            collectionLabel.Alignment = TextAnchor.LowerLeft;
            collectionLabel.OverflowMode = TextOverflowModes.Overflow;

            countLabel = LabelFactory.Design3.Create(transform, "countLabel",LabelStyles.Text18Bold, Colors.Design3.Text.Default);
            countLabel.Alignment = TextAnchor.LowerLeft;
            countLabel.OverflowMode = TextOverflowModes.Overflow;

            emptyView = Create<CollectionEmptyView>(transform, "emptyView");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            LayoutShadow();
            LayoutBackground();
            LayoutEmptyView();
        }

        protected override void LayoutBackground()
        {
            base.LayoutBackground();
            BackgroundColor = Colors.Clear;
        }

        protected void LayoutShadow()
        {
            // Moved to first sibling on each layout so it draws beneath every other child; it is
            // shifted 12 right and down and made 12 shorter than the tile.
            shadow.SetAsFirstSibling();
            
            shadow.Width = Width;
            shadow.Height = Height - 12;
            shadow.Top = 12;
            shadow.Left = 12;
        }

        protected void LayoutEmptyView()
        {
            emptyView.Width = Width;
            // Same 12 height reduction as the shadow, anchored at the origin.
            emptyView.Height = Height - 12;
            emptyView.Position = Vector2.zero;
        }
        
        /// <summary>
        /// Builds a 1-pixel-wide vertical gradient between the two shadow colors, as tall as the
        /// collection tile size.
        /// </summary>
        private static void InitTextures ()
        {
            if (shadowGradientTexture is null) {
                shadowGradientTexture = Graphics2DUtils
                    .CreateVerticalLinearGradientTexture(
                        1,
                        (int)Measures.Tiles.CollectionTileSize.y,
                        new[]
                        {
                            Colors.Design3.CollectionShadow1,
                            Colors.Design3.CollectionShadow2
                        }
                    );
            }
        }
    }
}
