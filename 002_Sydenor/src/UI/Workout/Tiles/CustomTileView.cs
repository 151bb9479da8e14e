/*
 * Builds a fixed-size workout-menu tile whose title, description, icons and highlight tint come
 * from a CustomTileContainer. Initialize creates the view tree once and lazily loads two
 * background textures shared by all tiles. Set fills the tree from the data and starts the icon
 * downloads, and LayoutChildren positions everything from the current sizes. Icons stay hidden
 * until their image has loaded, and a description icon that arrives later reactivates the
 * description pill and requests another layout. Pointer enter and exit raise and restore the
 * highlight's alpha, and a click starts the data's remote action without awaiting it.
 */
using System;
using Sydenor.Backend.Content.Container;
using Sydenor.Backend.Content.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using PeldaRia.Utils.Threading;
using PeldaRia.Utils.Units;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Sydenor.UI.Workout.Tiles
{
    public class CustomTileView : BaseTileView, ISettableTile<CustomTileContainer>, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Horizontal margin on each side of the title and description text; the same value is also
        /// used as the description pill's height.
        /// </summary>
        private const float InsetHorizontal = 32;
        /// <summary>
        /// Cap on the title height, so wrapped text is cut with an ellipsis instead of growing down
        /// into the description area.
        /// </summary>
        private const float MaxTitleHeight = 80;

        private const string BackgroundImagePath = "Images/Design3/Tiles/workout-menu-tile-bg";
        private const string BackgroundHighlightImagePath = "Images/Design3/Tiles/workout-menu-tile-highlight";

        /// <summary>
        /// Static so every tile shares one loaded texture; InitTexture fills it on the first
        /// Initialize.
        /// </summary>
        private static Texture2D customBackgroundTexture;
        private static Texture2D customBackgroundHighlightTexture;

        private UIRawImageView background;
        private UIRawImageView backgroundHighlight;

        private UILabel titleLabel;
        private UICachedRawImageView titleIcon;

        private UIView descriptionBackground;
        private UILabel descriptionLabel;
        private UICachedRawImageView descriptionIcon;

        private UICachedRawImageView topIcon;

        /// <summary>
        /// The tile draws its own image background in place of the base class background.
        /// </summary>
        protected override bool ShowBackground => false;

        /// <summary>
        /// Hides base.Data with a typed view; the getter yields null if the base holds another
        /// container type.
        /// </summary>
        public new CustomTileContainer Data
        {
            get => base.Data as CustomTileContainer;
            set => base.Data = value;
        }

        protected override void Initialize()
        {
            base.Initialize();

            InitTexture();

            // The art is a fixed 264x264, and LayoutChildren places the description against
            // background.Height.
            background = UIRect.Create<UIRawImageView>(transform, "background");
            background.Size = new Vector2(264, 264);
            background.Texture = customBackgroundTexture;

            // Made a child of background so it is drawn above it; Set tints it per tile and the
            // pointer handlers switch its alpha between 0.8 and 1.
            backgroundHighlight = UIRect.Create<UIRawImageView>(background.transform, "backgroundHighlight");
            backgroundHighlight.Size = background.Size;
            backgroundHighlight.Texture = customBackgroundHighlightTexture;
            backgroundHighlight.Alpha = 0.8f;

            titleIcon = UIRect.Create<UICachedRawImageView>(background.transform, "titleIcon");
            titleIcon.Size = new Vector2(48, 48);

            titleLabel = LabelFactory.Design3.Create(background.transform, "titleLabel", LabelStyles.Text22Bold, Colors.Design3.Text.Default, "TITLE");
            titleLabel.EnableWordWrapping = true;
            titleLabel.OverflowMode = TextOverflowModes.Ellipsis;
            titleLabel.Alignment = TextAnchor.UpperCenter;

            // Holds the description icon and label; its height is fixed here, while its width is
            // recomputed in LayoutChildren from whichever parts are visible.
            descriptionBackground = UIRect.Create<UIView>(background.transform, "descriptionBackground");
            descriptionBackground.Height = InsetHorizontal;

            descriptionIcon = UIRect.Create<UICachedRawImageView>(descriptionBackground.transform, "descriptionIcon");
            descriptionIcon.Size = new Vector2(28, 28);

            descriptionLabel = LabelFactory.Design3.Create(descriptionBackground.transform, "descriptionLabel", LabelStyles.Text22Bold, Colors.Design3.Text.Muted, "description");
            descriptionLabel.OverflowMode = TextOverflowModes.Ellipsis;

            topIcon = UIRect.Create<UICachedRawImageView>(background.transform, "topIcon");
            topIcon.Size = new Vector2(40, 40);
        }

        public void Set(CustomTileContainer dataContainer, UnitSystem unitSystem)
        {
            // Data.Data below reads back through the typed getter of the container just assigned.
            Data = dataContainer;
            var data = Data.Data;

            backgroundHighlight.Color = data.BackgroundHighlightColor;

            titleLabel.Text = data.TitleText.ToUpper();
            titleLabel.Color = data.TitleColor;
            // Hidden first so a reused tile does not show an old icon; the Loaded callback shows
            // it again only after the new image arrives.
            titleIcon.Active = false;
            if (!string.IsNullOrEmpty(data.TitleIconUrl))
            {
                // Url is reset, then Loaded is attached, then the new Url is assigned, so the
                // callback is in place before the new load begins.
                titleIcon.Url = null;
                titleIcon.Loaded = () => { titleIcon.Active = true; };
                titleIcon.Url = data.TitleIconUrl;
            }

            descriptionLabel.Text = data.DescriptionText;
            descriptionLabel.Color = data.DescriptionColor;
            descriptionLabel.Active = !string.IsNullOrEmpty(data.DescriptionText);
            descriptionIcon.Active = false;
            if (!string.IsNullOrEmpty(data.DescriptionIconUrl))
            {
                descriptionIcon.Url = null;
                // The icon can finish loading after Set has decided the pill's visibility, so the
                // callback turns the pill on and flags a relayout to make room for the icon.
                descriptionIcon.Loaded = () => { descriptionIcon.Active = true; descriptionBackground.Active = true; NeedsLayoutChildren = true; };
                descriptionIcon.Url = data.DescriptionIconUrl;
            }

            descriptionBackground.BackgroundColor = data.DescriptionBackgroundColor;
            // The description icon is still inactive at this point, so the pill shows only when
            // there is text; an icon-only description appears once its icon loads.
            descriptionBackground.Active = descriptionLabel.Active || descriptionIcon.Active;

            topIcon.Active = false;
            if (!string.IsNullOrEmpty(data.TopIconUrl))
            {
                topIcon.Url = null;
                topIcon.Loaded = () => { topIcon.Active = true; };
                topIcon.Url = data.TopIconUrl;
            }

            // The lambda captures this call's data, so a click acts on the most recent Set; a null
            // RemoteAction makes the click do nothing.
            OnButtonClick = () =>
            {
                data.RemoteAction?.Process().AsyncCall();
            };
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Wraps the title within the tile width minus 32 on each side, before the height cap
            // is applied.
            titleLabel.TrimSize(Width - 2 * InsetHorizontal);
            titleLabel.Height = Mathf.Min(titleLabel.Height, MaxTitleHeight);
            titleLabel.Top = 138;
            titleLabel.CenterX = Width / 2;

            titleIcon.Top = 74;
            titleIcon.CenterX = Width / 2;

            // Width left for description text; with a 264-wide tile and a visible icon this is 264
            // - 64 - 36 = 164.
            float descriptionMaxWidth = Width - 2 * InsetHorizontal - (descriptionIcon.Active ? 28 + 8 : 0);

            descriptionIcon.CenterY = descriptionBackground.Height / 2;
            descriptionIcon.Left = 8;

            // Measures the label's natural width first, then clamps it to the space available.
            descriptionLabel.TrimSize();
            descriptionLabel.Width = Mathf.Min(descriptionLabel.Width, descriptionMaxWidth);
            descriptionLabel.Height = descriptionBackground.Height;
            descriptionLabel.CenterY = descriptionBackground.Height / 2;
            descriptionLabel.Left = descriptionIcon.Active ? descriptionIcon.Right + 8 : 8;

            // Pill width is 8 padding on each side plus the visible parts, plus an 8 gap when both
            // are shown; a 28 icon and a 100 label give 8 + 8 + 100 + 28 + 8 = 152.
            descriptionBackground.Width = 8 + 8 + (descriptionLabel.Active ? descriptionLabel.Width : 0) + (descriptionIcon.Active ? descriptionIcon.Width : 0) + (descriptionIcon.Active && descriptionLabel.Active ? 8 : 0);
            descriptionBackground.CenterX = Width / 2;
            // Pins the pill 12 units above the bottom edge of the background art.
            descriptionBackground.Bottom = background.Height - 12;

            topIcon.Top = 8;
            topIcon.Right = Width - 8;
        }

        protected override void LayoutBackground()
        {
            // Only resets positions; the sizes were fixed in Initialize.
            background.Position = Vector2.zero;
            backgroundHighlight.Position = Vector2.zero;
        }

        /// <summary>
        /// Loads each texture only while its field is still null; if Resources.Load finds no asset
        /// at the path it returns null, and a later call tries again.
        /// </summary>
        private static void InitTexture()
        {
            if (customBackgroundTexture is null)
            {
                customBackgroundTexture = Resources.Load<Texture2D>(BackgroundImagePath);
            }
            if (customBackgroundHighlightTexture is null)
            {
                customBackgroundHighlightTexture = Resources.Load<Texture2D>(BackgroundHighlightImagePath);
            }
        }

        /// <summary>
        /// Explicit interface implementations, called by Unity's EventSystem when the pointer
        /// enters or leaves the tile.
        /// </summary>
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            backgroundHighlight.Alpha = 1f;
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
            backgroundHighlight.Alpha = 0.8f;
        }
    }
}
