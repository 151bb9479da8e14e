/*
 * Shows an empty-collection placeholder: a gradient background, an optional icon, a truncated
 * title, a wrapped description and an optional "more" link with a hyperlink icon. Each child is
 * centred horizontally, and the whole group is then centred vertically. Set fills the icon and
 * texts, SetLink shows or hides the link, and both request a layout that recomputes every
 * position. All instances share one static gradient texture.
 */
using Sydenor.Backend.Settings;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using PeldaRia.Utils.Threading;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Common.Tiles.Widgets
{
    public class CollectionEmptyView : UIView
    {
        private const float IconSize = 48;
        private const float InsetHorizontal = 16;
        private const float TitleTopMargin = 24;
        private const float TitleBottomMargin = 16;

        private static Texture2D placeholderGradientTexture;

        private UIRawImageView placeholderBackground;

        protected CollectionIcon icon;
        protected UILabel titleLabel;
        protected UILabel descriptionLabel;
        protected UILabel linkText; // More
        protected UIImage linkIcon; // Link/Jump icon
        /// <summary>
        /// True only when this view and its link text are both active.
        /// </summary>
        public bool LinkActive => Active && linkText.Active;

        public void Set(string title, string description, Sprite iconSprite)
        {
            // A null sprite hides the icon, and CollectionIcon.SetIcon then returns without
            // touching its images.
            icon.Active = iconSprite != null;
            icon.SetIcon(iconSprite);
            titleLabel.Text = title;
            this.descriptionLabel.Text = description;

            NeedsLayoutChildren = true;
        }
        
        public void Set(string title, string description, string iconUrl)
        {
            // Only a null URL hides the icon; an empty string leaves it active. CollectionIcon
            // shows the remote image once it reports it loaded.
            icon.Active = iconUrl != null;
            icon.SetIcon(iconUrl);
            titleLabel.Text = title;
            this.descriptionLabel.Text = description;

            NeedsLayoutChildren = true;
        }

        public void SetLink(string url)
        {
            // The label text is read again from the translation table on each call. The URL itself
            // only decides visibility.
            linkText.Text = I18n.Get("WorkoutCollectionTileMoreLink");
            // TV OS don't support Open URL
            if (string.IsNullOrEmpty(url) || AppConfig.TvOsOrEditorTvOs)
            {
                // Text and icon are always switched together: hidden for an empty URL or under the
                // tvOS condition, shown otherwise.
                linkText.Active = linkIcon.Active = false;
            }
            else
            {
                linkText.Active = linkIcon.Active = true;
            }

            NeedsLayoutChildren = true;
        }

        protected override void Initialize()
        {
            base.Initialize();

            InitTextures();

            placeholderBackground = UIRect.Create<UIRawImageView>(transform, nameof(placeholderBackground));
            placeholderBackground.Texture = placeholderGradientTexture;

            icon = UIRect.Create<CollectionIcon>(transform, nameof(icon));
            icon.Color = Colors.Design3.Text.Subtle;

            titleLabel = LabelFactory.Design3.Create(transform, nameof(titleLabel),
                LabelStyles.Display32, Colors.Design3.Text.Subtle, "Collection");
            titleLabel.Alignment = TextAnchor.MiddleCenter;
            titleLabel.OverflowMode = TextOverflowModes.Truncate;

            descriptionLabel = LabelFactory.Design3.Create(transform, nameof(descriptionLabel),
                LabelStyles.Text18Bold, Colors.Design3.Text.Subtle, "This collection is empty");
            descriptionLabel.Alignment = TextAnchor.UpperCenter;
            descriptionLabel.EnableWordWrapping = true;
            
            linkText = LabelFactory.Design3.Create(transform,
                nameof(linkText),
                LabelStyles.Text20Bold.With(fontStyle: FontStyles.UpperCase),
                Colors.Design3.Link.Rest,
                I18n.Get("WorkoutCollectionTileMoreLink"));
            linkIcon = UIRect.Create<UIImage>(transform, nameof(linkIcon));
            linkIcon.Size = new Vector2(28, 28);
            linkIcon.Sprite = Resources.Load<Sprite>("Images/Design3/RouteDetail/icon-hyperlink");
            linkIcon.Color = Colors.Design3.Link.Rest;
            
            // The link starts hidden until SetLink is called with a non-empty URL.
            linkText.Active = linkIcon.Active = false;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            placeholderBackground.Size = Size;
            placeholderBackground.Position = Vector2.zero;

            icon.Size = new Vector2(IconSize, IconSize);
            icon.CenterX = Width / 2;
            icon.Top = 0;

            titleLabel.TrimSize(Width - InsetHorizontal * 2);
            titleLabel.CenterX = Width / 2;
            // Without an icon the title moves to the top, so the block starts with the title.
            titleLabel.Top = icon.Active ? icon.Bottom + TitleTopMargin : 0;

            descriptionLabel.TrimSize(Width - InsetHorizontal * 2);
            descriptionLabel.CenterX = Width / 2;
            descriptionLabel.Top = titleLabel.Bottom + TitleBottomMargin;
            
            // More link
            linkText.TrimSize();
            // The text, a 16-unit gap and the icon are centred as one group. The icon's Left uses
            // TitleBottomMargin, which also equals 16.
            var linkHorizontalSize = linkText.Width + 16 + linkIcon.Width;
            // The link goes 16 units below the description, or below the title when the
            // description is empty. It is positioned even while hidden.
            linkText.Top = TitleBottomMargin + (string.IsNullOrEmpty(descriptionLabel.Text) ? titleLabel.Bottom : descriptionLabel.Bottom);
            linkText.Left = (Width - linkHorizontalSize) / 2;
            linkIcon.CenterY = linkText.CenterY;
            linkIcon.Left = linkText.Right + TitleBottomMargin;

            // Vertical Center Align
            var positionY = (linkText.Active ? linkText.Bottom : (string.IsNullOrEmpty(descriptionLabel.Text)? titleLabel.Bottom:descriptionLabel.Bottom)) ;
            var offsetY = (Height - positionY) / 2;
            icon.Top += offsetY;
            titleLabel.Top += offsetY;
            descriptionLabel.Top += offsetY;
            linkText.Top += offsetY;
            linkIcon.Top += offsetY;
        }

        private static void InitTextures()
        {
            // Built on the first Initialize and reused by all later instances.
            if (placeholderGradientTexture == null)
            {
                placeholderGradientTexture = Graphics2DUtils.CreateLinearGradientTexture(840, 556,
                    new Vector2(84f, 556f), new Vector2(932.4f, 161.24f),
                    new[] { Colors.Design3.LoadingSkeleton1, Colors.Design3.LoadingSkeleton2, Colors.Design3.LoadingSkeleton1 });
            }
        }
    }
}
