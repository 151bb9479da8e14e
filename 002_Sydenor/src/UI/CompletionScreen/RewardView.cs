/*
 * Builds one reward tile: an image above a label, in a fixed 440 by 390 box. The image comes
 * either from a local sprite or from a cached remote image. LayoutChildren shows exactly one of
 * the two, depending on whether a sprite was set.
 */
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using static Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.CompletionScreen
{
    public class RewardView : UIRect
    {
        private const float PreferredWidth = 440f;
        private const float ImageSize = 280f;
        private const float MaxLabelSize = 94f;
        private const float Space = 16f;

        /// <summary>
        /// Shared by all tiles and loaded on the first Initialize, so the fallback image is fetched
        /// from Resources once.
        /// </summary>
        private static Texture defaultIconTexture = null;

        public UILabel Label { get; private set; }
        private UIImage icon;
        private UICachedRawImageView cachedImage;

        protected override void Initialize()
        {
            base.Initialize();
            InitTextures();
            
            Label = LabelFactory.Design3.Create(
                transform, 
                "Label",
                LabelStyles.Text64ExtraBold, 
                Design3.Text.Default);
            Label.Alignment = TextAnchor.MiddleCenter;
            Label.EnableWordWrapping = true;
            Label.OverflowMode = TextOverflowModes.Ellipsis;

            icon = Create<UIImage>(transform, "icon");
            cachedImage = Create<UICachedRawImageView>(transform, "cachedImage");
            cachedImage.Texture = defaultIconTexture;
            icon.Size = cachedImage.Size = new Vector2(ImageSize, ImageSize);
        }

        public void TrimSize()
        {
            Width = PreferredWidth;
            Label.Width = Width;
            // The label takes its text's preferred height up to 94, but the tile height stays 280
            // + 16 + 94 = 390, so every tile is the same size.
            Label.Height = Mathf.Min(Label.TextComponent.preferredHeight, MaxLabelSize);
            Height = ImageSize + Space + MaxLabelSize;
            NeedsLayoutChildren = true;
        }

        public void Set(string text, string imageUrl)
        {
            Label.Text = text;
            cachedImage.Url = imageUrl;
            TrimSize();
        }

        public void Set(string text, Sprite sprite)
        {
            Label.Text = text;
            icon.Sprite = sprite;
            TrimSize();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The label, gap and image are centred vertically as a block; a 60-high label leaves
            // (390 - 356) / 2 = 17 above and below.
            var emptySpace = (Height - (Label.Height + Space + ImageSize)) / 2;
            Label.CenterX = Width * 0.5f;
            Label.Bottom = Height - emptySpace;

            icon.CenterX = cachedImage.CenterX = Width * 0.5f;
            icon.Bottom = cachedImage.Bottom = Label.Top - Space;
            // Without a sprite, the cached image is shown and the icon hidden, so a sprite that
            // Resources.Load could not find still leaves the default placeholder texture visible.
            cachedImage.Active = icon.Hidden = icon.Sprite == null;
        }

        private static void InitTextures()
        {
            if (defaultIconTexture == null)
            {
                defaultIconTexture = Resources.Load<Texture>("Images/Design3/CompletionScreen/jersey-placeholder");
            }
        }
    }
}
