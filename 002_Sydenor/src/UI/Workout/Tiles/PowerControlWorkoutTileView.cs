/*
 * Draws the tile for the power-control workout mode: a full-size background image, a fixed
 * translated title and a coins-per-minute value beneath it. The background texture is loaded once
 * and shared by every instance through a static field. Set stores the container, rebuilds the
 * coins view and points the tile at the power-control detail page. LayoutChildren limits the title
 * to the insets and a maximum height, then places the coins view under it.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.ControlWorkout.Content.Container;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.Workout.Content.ControlWorkout;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Formatting;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage.Widgets;
using ArApp.Bff.Model;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Workout.Tiles {
    public class PowerControlWorkoutTileView : BaseTileView, ISettableTile<PowerControlWorkoutTileContainer> {
        #region Static Fields

        private const float VerticalSpacing = 8f;
        private const float InsetHorizontal = 16;
        private const float InsetVertical = 24;
        private const float MaxTitleHeight = 64f;

        private const string BackgroundImagePath = "Images/Design3/Tiles/power-control-workout-tile-background";
        /// <summary>
        /// Static, so all instances share one texture, loaded lazily in InitTexture.
        /// </summary>
        private static Texture2D backgroundTexture;

        #endregion

        #region Fields / UI

        private UIRawImageView background;

        private UILabel title;
        private UIRect coinsView;
        #endregion

        #region Overrides

        /// <summary>
        /// The base background is turned off; the tile's own image is sized in LayoutBackground
        /// instead.
        /// </summary>
        protected override bool ShowBackground => false;

        #endregion

        public PowerControlWorkoutTileContainer Data {
            // The as-cast gives null when the base holds a container of another type.
            get => base.Data as PowerControlWorkoutTileContainer;
            set => base.Data = value;
        }

        #region UI Lifecycle
        protected override void Initialize() {
            base.Initialize();
            InitTexture();

            background = Create<UIRawImageView>(transform, "background");
            background.Texture = backgroundTexture;

            title = LabelFactory.Design3.Create(transform, "title", LabelStyles.Display32, Colors.Design3.Text.Default, I18n.Get("PowerControlWorkoutModeLabel"));
            // Wrapping with an ellipsis works together with the 64-unit height cap in
            // LayoutChildren, so a long title is cut off instead of pushing the coins view down.
            title.EnableWordWrapping = true;
            title.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
        }

        public void Set(PowerControlWorkoutTileContainer dataContainer, UnitSystem unitSystem) {
            Data = dataContainer;

            // Each Set replaces the previous coins view, so repeated calls do not stack value
            // views.
            if (coinsView != null) {
                Destroy(coinsView.gameObject);
            }

            // The value comes from a static formatter property, not from dataContainer.
            var coins = PowerControlWorkoutFormatter.CoinsPerMinute;
            coinsView = coins.CreateValueView(transform, LabelStyles.Text18Bold, Colors.Design3.Text.Accent);
            SetDetailPageAddress(AddressRegistry.DetailAddress.ControlWorkout.PowerControlWorkout.Page);
        }
        #endregion
        #region UI Lifecycle

        protected override void LayoutChildren() {
            base.LayoutChildren();

            // The width leaves room for the insets on both sides. For example, a tile 300 wide
            // gives a title up to 268 wide, and the height is then capped at 64.
            title.TrimSize(Width - 2 * InsetHorizontal);
            title.Height = Mathf.Min(title.Height, MaxTitleHeight);

            title.Position = new Vector2(InsetHorizontal, InsetVertical);

            if (coinsView != null) {
                coinsView.Left = title.Left;
                // The coins view is placed 8 units under the capped title bottom.
                coinsView.Top = title.Bottom + VerticalSpacing;
            }
        }

        protected override void LayoutBackground() {
            background.Position = Vector2.zero;
            background.Size = Size;
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Resources.Load runs only while the cache is null, so a failed load is tried again on the
        /// next Initialize.
        /// </summary>
        private static void InitTexture() {
            if (backgroundTexture == null) {
                backgroundTexture = Resources.Load<Texture2D>(BackgroundImagePath);
            }
        }
        #endregion
    }
}
