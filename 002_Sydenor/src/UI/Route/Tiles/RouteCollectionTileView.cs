/*
 * Fills one route-collection tile from a RouteCollectionTileContainer and positions its parts.
 * Initialize builds the view tree once: it wraps the background image in a clipping masker and
 * adds an overlay gradient that uses a texture shared by all tiles. Set then copies the model into
 * the detail-page address, background, icon, labels and empty view, and requests a relayout.
 * LayoutChildren places title, count and icon, with the icon's presence narrowing the text width.
 * ContentReady stays false until a Set with a non-null model completes, and OnClicked behaves
 * differently when the empty view is showing.
 */
using Sydenor.Backend.Route.RouteCollection;
using Sydenor.Backend.Route.RouteCollection.Content.Container;
using Sydenor.Backend.Route.RouteCollection.Model;
using Sydenor.UI.Common.Consts;
using PeldaRia.UI;
using PeldaRia.Utils.Drawing;
using PeldaRia.Utils.Threading;
using PeldaRia.Utils.Units;
using Sydenor.UI.Common.Tiles;
using UnityEngine;
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Translation;
using Sydenor.Backend.ContentProvider.Model;
using Sydenor.Backend.Sort;

namespace Sydenor.UI.Route.Tiles
{
    public class RouteCollectionTileView : BaseCollectionTileView, ISettableTile<RouteCollectionTileContainer>
    {
        /// <summary>
        /// Both the masker and the overlay are 12 units shorter than the tile, which leaves an
        /// unclipped strip along the bottom.
        /// </summary>
        private const float IconSpacing = 12f;

        private UIView backgroundMasker;
        private UIRawImageView imageOverlayGradient;

        /// <summary>
        /// Static, so one texture is created by the first InitTextures call and reused by every
        /// tile.
        /// </summary>
        private static Texture2D imageOverlayGradientTexture;

        /// <summary>
        /// Reset at the start of Set and stays false when the tile model is null, because Set
        /// returns before setting it again.
        /// </summary>
        private bool contentReady;

        /// <summary>
        /// Reserves 40 extra units for the icon only while it is shown; with width 300 and an icon,
        /// the labels are trimmed to 300 - 16 - 56 = 228.
        /// </summary>
        protected float TitleRightInset => 16f + (collectionIcon.Active ? 40f : 0f);

        public override bool ContentReady => base.ContentReady && contentReady;

        public new RouteCollectionTileContainer Data
        {
            // Yields null when the base data is not a RouteCollectionTileContainer.
            get => base.Data as RouteCollectionTileContainer;
            set => base.Data = value;
        }

        protected override void Initialize()
        {
            base.Initialize();
            InitTextures();

            // The masker takes the background image's sibling slot and then becomes its parent, so
            // the image keeps its draw order and is clipped to the masker's bounds.
            backgroundMasker = UIRect.Create<UIView>(transform, nameof(backgroundMasker));
            backgroundMasker.SetSiblingIndex(backgroundImage.GetSiblingIndex());
            backgroundImage.Parent = backgroundMasker.transform;
            backgroundMasker.MaskChildren = true;

            // The base gradient is hidden and the overlay below draws a gradient over the clipped
            // image instead.
            backgroundGradient.Active = false;

            imageOverlayGradient = UIRect.Create<UIRawImageView>(transform, nameof(imageOverlayGradient));
            imageOverlayGradient.Texture = imageOverlayGradientTexture;
            // Placed directly after the masker so it draws over the background image.
            imageOverlayGradient.SetSiblingIndex(backgroundMasker.GetSiblingIndex() + 1);
        }

        public void Set(RouteCollectionTileContainer dataContainer, UnitSystem unitSystem)
        {
            // Cleared first so ContentReady reports false while the tile is being refilled.
            contentReady = false;
            Data = dataContainer;

            var tileModel = dataContainer.Data;

            if (tileModel is null)
            {
                return;
            }

            // The sort comes from the container's address, with descending used as the fallback
            // order.
            var (sortOrderString, sortOrder) = dataContainer.Address.GetSortSettings(SortOrder.Descending);
            var sortSettingsOptions = SortSettingsOptions.DefaultRouteSortSettings;
            var sortSettings = new SortSettings(sortSettingsOptions, sortOrderString, sortOrder);

            SetDetailPageAddress(new CollectionDetailScreenAddress(tileModel.Slug, nameof(Route), sortSettings));

            SetBackgroundImage(tileModel.Thumbnail);

            // A remote icon URL takes precedence. Otherwise a built-in sprite is chosen by
            // collection type, and the icon is hidden when the type has none, which also removes
            // the 40-unit title inset.
            if (!string.IsNullOrEmpty(tileModel.IconUrl))
            {
                collectionIcon.SetIcon(tileModel.IconUrl);
                collectionIcon.Active = true;
            }
            else
            {
                var icon = GetCollectionIcon(tileModel.CollectionType);
                collectionIcon.SetIcon(icon);
                collectionIcon.Active = icon != null;
            }

            collectionLabel.Text = tileModel.Name;
            countLabel.Text = I18n.Get("CollectionTileViewCountLabel", tileModel.ItemsCount);

            // The empty view uses the same icon source as the tile.
            if (!string.IsNullOrEmpty(tileModel.IconUrl))
            {
                emptyView.Set(tileModel.Name, tileModel.Description, tileModel.IconUrl);
            }
            else
            {
                emptyView.Set(tileModel.Name, tileModel.Description, GetCollectionIcon(tileModel.CollectionType));
            }

            // A tile with zero items shows its empty view, and this also changes what OnClicked
            // does.
            emptyView.Active = tileModel.ItemsCount == 0;
            emptyView.SetLink(tileModel.RemoteAction?.ActionUrl);
            // Marks the tile for relayout, since the new texts and icon visibility change label
            // widths and positions.
            NeedsLayoutChildren = true;
            contentReady = true;
        }

        /// <summary>
        /// Loads the sprite from Resources on every call; types not listed return null.
        /// </summary>
        public static Sprite GetCollectionIcon(RouteCollectionType collectionType) =>
            collectionType switch
            {
                RouteCollectionType.Favourite => Resources.Load<Sprite>(@"Images/Design3/Collections/icon-heart"),
                RouteCollectionType.Created => Resources.Load<Sprite>(@"Images/Design3/Collections/icon-add-circle"),
                RouteCollectionType.Downloaded => Resources.Load<Sprite>(@"Images/Design3/Collections/icon-download"),
                RouteCollectionType.Unfinished => Resources.Load<Sprite>(@"Images/Design3/Collections/icon-ride-default"),
                RouteCollectionType.Challenge => Resources.Load<Sprite>(@"Images/Design3/Collections/icon-challenge"),
                _ => null
            };

        /// <summary>
        /// A tile with items uses the base click. On an empty tile, a click only starts the remote
        /// action, and only when the empty view's link is active.
        /// </summary>
        public override void OnClicked()
        {
            if (!emptyView.Active)
            {
                base.OnClicked();
                return;
            }

            if (emptyView.LinkActive)
            {
                // Fire-and-forget: the action's outcome is not awaited here.
                Data.Data.RemoteAction?.Process().AsyncCall();
            }
        }

        /// <summary>
        /// LayoutTitle must run before LayoutCount, because the count's Top is read from
        /// collectionLabel.Bottom.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            LayoutGradient();
            LayoutTitle();
            LayoutCount();
            LayoutIcon();
        }

        protected override void LayoutBackground()
        {
            base.LayoutBackground();

            backgroundMasker.Width = Width;
            backgroundMasker.Height = Height - IconSpacing;
            backgroundMasker.Left = 0f;
            backgroundMasker.Top = 0f;
        }

        private void LayoutGradient()
        {
            imageOverlayGradient.Width = Width;
            imageOverlayGradient.Height = Height - IconSpacing;
            imageOverlayGradient.Left = 0f;
            imageOverlayGradient.Top = 0f;
        }

        private void LayoutTitle()
        {
            collectionLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            collectionLabel.TrimSize(Width - 16f - TitleRightInset);
            collectionLabel.Left = 16f;
            collectionLabel.Top = 24f;
        }

        private void LayoutCount()
        {
            countLabel.TrimSize(Width - 16f - TitleRightInset);
            countLabel.Left = 16f;
            // The count sits 8 units below wherever the trimmed title ends.
            countLabel.Top = collectionLabel.Bottom + 8f;
        }

        private void LayoutIcon()
        {
            collectionIcon.Top = 24f;
            // Right-aligned 16 units from the edge, inside the 40 units that TitleRightInset
            // reserves.
            collectionIcon.Right = Width - 16f;
        }

        private void InitTextures()
        {
            // A one-pixel-wide texture as tall as the standard collection tile, stretched across
            // the overlay's width.
            imageOverlayGradientTexture ??= Graphics2DUtils.CreateVerticalLinearGradientTexture(
                width: 1,
                height: (int)Measures.Tiles.CollectionTileSize.y,
                colors: new[] { Colors.Design3.CollectionOverlay1, Colors.Design3.CollectionOverlay2 });
        }
    }
}
