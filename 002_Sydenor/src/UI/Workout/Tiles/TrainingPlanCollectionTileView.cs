/*
 * Tile for a collection of training plans. It shows the collection's name and plan count, centred
 * vertically over a background image that falls back to a default texture. Set fills the labels
 * and the empty-state view from the container. ContentReady reports true only once a Set with
 * non-null data has finished, in addition to the base readiness.
 */
using Sydenor.Backend.TrainingPlan.TrainingPlanCollection.Content.Container;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Tiles;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Workout.Tiles
{
    public class TrainingPlanCollectionTileView : BaseCollectionTileView, ISettableTile<TrainingPlanCollectionTileContainer>
    {
        private const string BackgroundPlaceholderPath = "Images/Design3/Tiles/tp-collection-background-default";
        private const float TitleHorizontalInset = 64;

        private static Texture2D defaultTexture;

        /// <summary>
        /// Cleared at the start of Set and raised only at its end, so a container with null data
        /// leaves the tile not ready.
        /// </summary>
        private bool contentReady;

        public override bool ContentReady => base.ContentReady && contentReady;

        public TrainingPlanCollectionTileContainer Data { get => base.Data as TrainingPlanCollectionTileContainer; set => base.Data = value; }

        protected override void Initialize()
        {
            base.Initialize();

            InitTextures();

            // Shows the placeholder until Set supplies an image URL.
            backgroundImage.Texture = defaultTexture;
            backgroundGradient.Active = false;
        }

        public void Set(TrainingPlanCollectionTileContainer dataContainer, UnitSystem unitSystem)
        {
            contentReady = false;

            Data = dataContainer;
            var data = dataContainer.Data;
            if (data == null)
            {
                return;
            }

            collectionIcon.Active = false;
            collectionLabel.Text = data.Name;
            countLabel.Text = I18n.Get("CollectionTileViewTPCountLabel", data.ItemsCount);
            // The URL is cleared, then the placeholder is assigned, then the collection's URL is
            // set. This way the placeholder is applied with no URL attached.
            backgroundImage.Url = null;
            backgroundImage.Texture = defaultTexture;
            backgroundImage.Url = data.ImageUrl;

            emptyView.Set(data.Name, data.Description, data.IconUrl);
            // The empty-state view is filled on every Set but shown only when the collection holds
            // no items.
            emptyView.Active = data.ItemsCount == 0;

            NeedsLayoutChildren = true;
            contentReady = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            LayoutTitleAndCount();
        }

        protected override void LayoutBackground()
        {
            BackgroundColor = Colors.Clear;
            backgroundImage.Width = Width;
            // The background image stops 12 units short of the tile's bottom edge.
            backgroundImage.Height = Height - 12;
            backgroundImage.Position = Vector2.zero;
        }

        private void LayoutTitleAndCount()
        {
            collectionLabel.HorizontalAlignment = TMPro.HorizontalAlignmentOptions.Left;
            collectionLabel.TrimSize(Width - TitleHorizontalInset * 2);
            collectionLabel.Left = TitleHorizontalInset;
            collectionLabel.Top = 0;

            countLabel.TrimSize(Width - TitleHorizontalInset * 2);
            countLabel.Left = TitleHorizontalInset;
            countLabel.Top = collectionLabel.Bottom + 8;

            // Centres the name and count block vertically. Both labels are first laid out from the
            // top, then shifted down by half the space left below the count. For Height 200 and a
            // count bottom of 80, the shift is 60, leaving 60 above and 60 below.
            var delta = (Height - countLabel.Bottom) / 2;
            collectionLabel.Top += delta;
            countLabel.Top += delta;
        }

        private static void InitTextures()
        {
            if (defaultTexture == null)
            {
                defaultTexture = Resources.Load<Texture2D>(BackgroundPlaceholderPath);
            }
        }
    }
}
