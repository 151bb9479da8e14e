/*
 * Shows a workout collection as a tile with its name, item count and background image; when the
 * collection has no items, an empty view is shown instead, and it can open an external link. Set
 * clears readiness, fills the labels and image from the container, sets the detail-page address
 * and requests layout; ContentReady stays false until Set finishes with non-null data. Clicks go
 * to the base behaviour unless the empty view is showing, in which case only an active link is
 * opened, with authentication added by the url provider taken from IoC. Layout places the title
 * and count at a 16-unit inset and makes the backgrounds 12 units shorter than the tile.
 */
using System;
using System.Threading.Tasks;
using Sydenor.Backend.ContentProvider;
using Caliburn.Micro;
using Sydenor.Backend.Sort;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Http.UrlProvider;
using Sydenor.Backend.Workout.WorkoutCollection.Content.Container;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Tiles;
using PeldaRia.Utils.Threading;
using PeldaRia.Utils.Units;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Tiles
{
    public class WorkoutCollectionTileView : BaseCollectionTileView, ISettableTile<WorkoutCollectionTileContainer>
    {
        private const string DefaultBackgroundImagePath = "Images/Design3/Tiles/workout-collection-default-background";

        private static Texture2D workoutCollectionDefaultBackgroundTexture;

        private UIView baseCollectionBackground;
        private UICachedRawImageView collectionBackgroundImage;

        private bool contentReady;

        private SydenorUrlProvider urlProvider;

        /// <summary>
        /// True only when the base is ready and this tile's own Set has completed; a Set with null
        /// collection data leaves it false.
        /// </summary>
        public override bool ContentReady => base.ContentReady && contentReady;

        protected override bool ShowBackground => false;

        public new WorkoutCollectionTileContainer Data
        {
            get => base.Data as WorkoutCollectionTileContainer;
            set => base.Data = value;
        }

        protected override void Awake()
        {
            base.Awake();

            // Resolved from the Caliburn.Micro IoC container in Awake, before any click can reach
            // OpenUrl.
            urlProvider = IoC.Get<SydenorUrlProvider>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            InitTextures();

            baseCollectionBackground = UIRect.Create<UIView>(transform, "baseCollectionBackground");
            baseCollectionBackground.BackgroundColor = Colors.Design3.Background.Canvas;
            // The canvas-coloured base takes sibling index 0 and the image index 1, so both are
            // drawn behind the tile's other children.
            baseCollectionBackground.SetAsFirstSibling();

            collectionBackgroundImage = UIRect.Create<UICachedRawImageView>(transform, "collectionBackgroundImage");
            collectionBackgroundImage.Texture = workoutCollectionDefaultBackgroundTexture;
            collectionBackgroundImage.SetSiblingIndex(1);
        }

        public override void OnClicked()
        {
            // While the empty view is active, a click never opens the detail page; without an
            // active link it does nothing.
            if (emptyView.Active)
            {
                if (emptyView.LinkActive)
                {
                    OpenUrl(Data.Data.LinkUrl).AsyncCall();
                }
            }
            else
            {
                base.OnClicked();
            }
        }

        private async Task OpenUrl(string targetUrl)
        {
            try
            {
                // new Uri throws on a malformed address; that exception is caught below like a
                // failure of the auth call.
                var authenticatedUri = await urlProvider.EnrichUrlWithAuth(new Uri(targetUrl));
                // The tile can be destroyed during the await, and nothing is opened in that case.
                if (IsDestroyed())
                {
                    return;
                }
                UIUtils.OpenUrl(authenticatedUri);

            }
            catch (Exception e)
            {
                // On any failure a warning is logged and the address is opened without
                // authentication.
                log.Warn(e, "Failed to open auth URL: {TargetUrl}", targetUrl);
                UIUtils.OpenUrl(targetUrl);
            }
        }


        public void Set(WorkoutCollectionTileContainer dataContainer, UnitSystem unitSystem)
        {
            // Cleared first so ContentReady reads false while the data changes; with null data the
            // early return keeps it false and leaves the earlier labels and image in place.
            contentReady = false;

            Data = dataContainer;
            var collectionData = dataContainer.Data;

            if (collectionData == null)
            {
                return;
            }

            SetDetailPageAddress(new CollectionDetailScreenAddress(collectionData.Slug, "Workout", null, null));

            collectionLabel.Text = collectionData.Name;

            countLabel.Text = I18n.Get("CollectionTileViewWorkoutsCountLabel", collectionData.ItemsCount);

            // Resets the Url, shows the default texture, then sets the new Url, so the default
            // remains visible until the remote image replaces it.
            collectionBackgroundImage.Url = null;
            collectionBackgroundImage.Texture = workoutCollectionDefaultBackgroundTexture;
            collectionBackgroundImage.Url = collectionData.ImageUrl;

            emptyView.Set(collectionData.Name, collectionData.Description, collectionData.IconUrl);
            // The empty view is shown only for a collection with zero items.
            emptyView.Active = collectionData.ItemsCount == 0;
            emptyView.SetLink(collectionData.LinkUrl);

            NeedsLayoutChildren = true;
            contentReady = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            LayoutTitle();
            LayoutCount();
            LayoutBackground();
        }

        private void LayoutTitle()
        {
            collectionLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            // The title is left-aligned and trimmed to the tile width minus 16 on each side.
            collectionLabel.TrimSize(Width - 2 * 16);
            collectionLabel.Left = 16;
            collectionLabel.Top = 24;
        }

        private void LayoutCount()
        {
            countLabel.TrimSize(Width - 2 * 16);
            countLabel.Left = 16;
            // Placed 8 below the title's bottom, so LayoutTitle must run before LayoutCount.
            countLabel.Top = collectionLabel.Bottom + 8;
        }

        protected override void LayoutBackground()
        {
            baseCollectionBackground.Width = Width;
            // 12 units shorter than the tile, which leaves a strip at the bottom uncovered.
            baseCollectionBackground.Height = Height - 12;
            baseCollectionBackground.Position = Vector2.zero;

            collectionBackgroundImage.Width = Width;
            collectionBackgroundImage.Height = Height - 12;
            collectionBackgroundImage.Position = Vector2.zero;
        }

        private void InitTextures()
        {
            if (workoutCollectionDefaultBackgroundTexture is null)
            {
                workoutCollectionDefaultBackgroundTexture = Resources.Load<Texture2D>(DefaultBackgroundImagePath);
            }
        }
    }
}
