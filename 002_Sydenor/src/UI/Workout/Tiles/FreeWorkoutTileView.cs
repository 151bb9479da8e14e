/*
 * Tile for the free-workout mode. It shows a full-size background image, a localized title and a
 * coins-per-minute value under the title, and it opens the free workout detail screen. Initialize
 * builds the fixed parts once, and Set rebuilds the coins view from the container data.
 * LayoutChildren and LayoutBackground place the parts, with the title capped in height and
 * truncated with an ellipsis.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using static Sydenor.UI.Common.Formatting.ApiFormatters;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Workout.Tiles
{
    public class FreeWorkoutTileView : BaseTileView, ISettableTile<FreeWorkoutTileContainer>
    {
        private const float VerticalSpacing = 8.0f;
        private const float Inset = 40.0f;
        private const float MaxTitleHeight = 80.0f;

        private const string BackgroundImagePath = "Images/Design3/Tiles/free-workout-tile-background";
        /// <summary>
        /// Static, so the first instance loads the texture from Resources and every later instance
        /// reuses it.
        /// </summary>
        private static Texture2D backgroundTexture;

        private UIRawImageView background;
        private UILabel title;
        private UIRect coinsView;

        /// <summary>
        /// Disables the base tile background. LayoutBackground instead stretches this tile's own
        /// image over its whole size.
        /// </summary>
        protected override bool ShowBackground => false;

        public FreeWorkoutTileContainer Data { get => base.Data as FreeWorkoutTileContainer; set => base.Data = value; }

        protected override void Initialize()
        {
            base.Initialize();

            InitTexture();

            background = UIRect.Create<UIRawImageView>(transform, "background");
            background.Texture = backgroundTexture;

            title = LabelFactory.Design3.Create(transform, "title", LabelStyles.Display40, Colors.Design3.Text.Default,
                I18n.Get("FreeWorkoutModeLabel"));
            title.EnableWordWrapping = true;
            title.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
        }

        public void Set(FreeWorkoutTileContainer dataContainer, UnitSystem unitSystem)
        {
            Data = dataContainer;

            // The coins view is rebuilt on each Set. The previous one is destroyed first, so views
            // do not stack up when the tile is reused.
            if (coinsView != null)
            {
                Destroy(coinsView.gameObject);
            }

            var coins = new FreeWorkoutFormatter(Data.Data).CoinsPerMinute;
            coinsView = coins.CreateValueView(transform,
                LabelStyles.Text20, Colors.Design3.Text.Accent);

            SetDetailPageAddress(new FreeWorkoutDetailScreenAddress());
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.TrimSize(Width - MaxTitleHeight);
            // Caps the title at 80 units. Longer wrapped text is cut off with the ellipsis set in
            // Initialize.
            title.Height = Mathf.Min(title.Height, MaxTitleHeight);
            title.Position = new Vector2(Inset, Inset);

            // coinsView stays null until the first Set, and layout can run before that.
            if (coinsView != null)
            {
                coinsView.Left = title.Left;
                coinsView.Top = title.Bottom + VerticalSpacing;
            }
        }

        protected override void LayoutBackground()
        {
            background.Position = Vector2.zero;
            background.Size = Size;
        }

        private static void InitTexture()
        {
            if (backgroundTexture == null)
            {
                backgroundTexture = Resources.Load<Texture2D>(BackgroundImagePath);
            }
        }
    }
}
