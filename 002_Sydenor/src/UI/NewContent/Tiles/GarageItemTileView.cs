/*
 * Shows one garage item in a content tile: a promo image with a blurred, masked halo behind it,
 * the title, a coin price badge, and either weight and aerodynamics rank rows or a description.
 * Initialize builds the child views once. Set fills them from the item data, installs a click
 * handler that opens an avatar preview of that part, and marks the tile for layout. The layout
 * overrides then position everything relative to the base tile's background image and title label.
 */
using System;
using Sydenor.Backend.Avatar;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.NewContent.Content.Container;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.UserProfile.AvatarSetup;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.NewContent.Tiles
{
    public class GarageItemTileView : AdvancedTileView, ISettableTile<NewContentGarageItemTileContainer>
    {
        private const string CoinsBackgroundPath = "Images/Design3/Garage/part-price-background";
        private const string MaskPath = "Images/Design3/Masks/circular-mask";
        private const int ImageSize = 310;

        #region Properties

        /// <summary>
        /// Hides the base Data with a typed view. The getter yields null when the stored data is
        /// not this container type.
        /// </summary>
        public new NewContentGarageItemTileContainer Data
        {
            get => base.Data as NewContentGarageItemTileContainer;
            set => base.Data = value;
        }

        #endregion

        #region Components

        private UIMaskedCachedRawImageView backgroundMaskedImage;
        private UIImage coinsBackground;
        private UIImageLabel coinsCost;
        private PhysicalPropertyRankView weightRankView;
        private PhysicalPropertyRankView aeroRankView;
        private UILabel descriptionLabel;

        #endregion

        protected override void Initialize()
        {
            base.Initialize();

            backgroundMaskedImage = Create<UIMaskedCachedRawImageView>(transform, nameof(backgroundMaskedImage));
            backgroundMaskedImage.MaskTexture = Resources.Load<Texture2D>(MaskPath);
            backgroundMaskedImage.Alpha = 0.6f;
            backgroundMaskedImage.Blurred = true;
            backgroundMaskedImage.RelativeBlurAmount = 0.075f;
            backgroundMaskedImage.Color = Colors.Clear;
            // Makes a fade in effect only when image is loaded
            backgroundMaskedImage.Loaded += () => { backgroundMaskedImage.Color = Colors.White; };

            weightRankView = Create<PhysicalPropertyRankView>(transform, nameof(weightRankView));
            weightRankView.IconSize = new Vector2(32, 32);
            weightRankView.DotSize = new Vector2(16, 16);
            weightRankView.IconSpacing = 26;
            weightRankView.DotSpacing = 10;

            aeroRankView = Create<PhysicalPropertyRankView>(transform, nameof(aeroRankView));
            aeroRankView.IconSize = new Vector2(32, 32);
            aeroRankView.DotSize = new Vector2(16, 16);
            aeroRankView.IconSpacing = 26;
            aeroRankView.DotSpacing = 10;

            coinsBackground = Create<UIImage>(transform);
            coinsBackground.name = nameof(coinsBackground);
            coinsBackground.Sprite = Resources.Load<Sprite>(CoinsBackgroundPath);

            coinsCost = ImageLabelFactory.Design3.Create(coinsBackground.transform, nameof(coinsCost),
                LabelStyles.Text24Bold,
                Resources.Load<Sprite>("Images/Design3/ValueIcons/icon-coin"),
                Colors.Design3.Text.Accent,
                null,
                28);

            descriptionLabel = LabelFactory.Design3.Create(transform, nameof(descriptionLabel), LabelStyles.Text20,
                Colors.Design3.Text.Muted);
            // Long descriptions end in an ellipsis. The label stays hidden until Set shows it for
            // items without physical properties.
            descriptionLabel.OverflowMode = TextOverflowModes.Ellipsis;
            descriptionLabel.Hidden = true;
        }

        public void Set(NewContentGarageItemTileContainer dataContainer, UnitSystem unitSystem)
        {
            // Rank rows are hidden first so that a reused tile drops the previous item's rows.
            // This also applies when the item data is null, in which case Set returns before any
            // text, image or click handler is replaced.
            weightRankView.Hidden = true;
            aeroRankView.Hidden = true;
            Data = dataContainer;
            var assetInstanceData = dataContainer.Data.Data;

            if (assetInstanceData is null)
            {
                return;
            }

            // The handler captures this item's data, so each Set call replaces the previous click
            // target. The preview screen is loaded with just this one part id.
            OnButtonClick = () =>
            {
                var screen = (AvatarPreviewScreen) Screens.Push(new AvatarPreviewScreenAddress());
                screen.Controller.LoadWithPreviewPartIds(new () { assetInstanceData.Id });
            };

            SetTitle(assetInstanceData.Title);
            descriptionLabel.Text = assetInstanceData.Description;

            SetBackgroundImage(assetInstanceData.PromoImageUrl);
            // Clearing the URL and making the halo transparent before assigning the new URL keeps
            // the old picture from showing under the new item. The halo reappears only when its
            // Loaded handler turns it white again.
            backgroundMaskedImage.Url = null;
            backgroundMaskedImage.Color = Colors.Clear;
            backgroundMaskedImage.Url = assetInstanceData.PromoImageUrl;

            // The price badge is shown only for priced items the user does not own. Owned or
            // unpriced items hide it.
            if (assetInstanceData.Price.HasValue && !assetInstanceData.Owned)
            {
                coinsBackground.Hidden = false;
                coinsCost.Text = assetInstanceData.Price.Value.ToString();
                coinsCost.TrimSize();
            }
            else
            {
                coinsBackground.Hidden = true;
            }

            if (assetInstanceData.HasPhysicalProperties)
            {
                // Ranks are scaled to a row of 10 dots. A WeightRank of 47 gives 4.7, which rounds
                // to 5. Math.Round's default round-to-even rule turns 45 into 4. Values above 105
                // round past 10 and are capped by the rank view.
                weightRankView.Set(AvatarPhysicsData.Type.Weight, 10, (int) Math.Round(assetInstanceData.WeightRank / 10d));
                aeroRankView.Set(AvatarPhysicsData.Type.Aero, 10, (int) Math.Round(assetInstanceData.AeroRank / 10d));

                weightRankView.Hidden = false;
                aeroRankView.Hidden = false;

                descriptionLabel.Hidden = true;
            }
            else
            {
                descriptionLabel.Hidden = false;
            }

            NeedsLayoutChildren = true;
        }

        protected override void LayoutBackground()
        {
            base.LayoutBackground();

            // Making the halo the first sibling draws it behind every other child of the tile.
            backgroundMaskedImage.SetAsFirstSibling();

            backgroundImage.Size = new Vector2(ImageSize, ImageSize);
            backgroundImage.CenterX = Width / 2;
            backgroundImage.Top = 0;

            // The 600-unit halo is centered on the 310-unit promo image, so the blur spills about
            // 145 units past it on each side.
            backgroundMaskedImage.Size = new Vector2(600, 600);
            backgroundMaskedImage.Center = backgroundImage.Center;
            
            backgroundGradient.Height = Height;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            coinsCost.TrimSize();
            // The badge wraps the coin label with 24 units of padding on each side and 6 above and
            // below. An 80 by 28 label gives a 128 by 40 badge, placed 16 above the title and 24
            // from the right edge.
            coinsBackground.Size = new Vector2(coinsCost.Width + 48, coinsCost.Height + 12);
            coinsBackground.Bottom = titleLabel.Top - 16;
            coinsBackground.Right = Width - 24;
            // The coin label is a child of the badge, so it is centered using the badge's own size
            // rather than its position in the tile.
            coinsCost.Center = coinsBackground.Size / 2;
           
            aeroRankView.TrimSize();
            aeroRankView.Top = titleLabel.Bottom + 24;
            aeroRankView.Left = titleLabel.Left;
            weightRankView.TrimSize();
            weightRankView.Top = aeroRankView.Bottom + 6;
            weightRankView.Left = aeroRankView.Left;
            
            // The description may use the tile width minus 48 but is capped at 112 units high. It
            // takes the same slot under the title as the rank rows, and Set shows only one of the
            // two.
            descriptionLabel.TrimSize(Width - 48);
            descriptionLabel.Height = Mathf.Min(descriptionLabel.Height, 112f);
            descriptionLabel.Left = titleLabel.Left;
            descriptionLabel.Top = titleLabel.Bottom + 24;
        }
    }
}
