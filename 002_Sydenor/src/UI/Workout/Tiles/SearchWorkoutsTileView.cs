/*
 * Draws a tile that opens the workout search screen. It shows a full-size background, a search
 * icon and an upper-case label, with icon and label centred together both across and down the
 * tile. Set stores the container, resets the label text and sets the click handler, which pushes a
 * new UI Toolkit workout search screen. The background texture is loaded lazily once into a static
 * field that every instance shares.
 */
using Sydenor.Backend.ContentProvider;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.Backend.Workout.Model;
using Sydenor.UI.Common.Buttons;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.ScreenSystem;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.UI.UIToolkit;
using Sydenor.UI.UIToolkit.Search.WorkoutSearch;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Workout.Tiles {
    public class SearchWorkoutsTileView : BaseTileView, ISettableTile<SearchWorkoutsTileContainer> {
        #region Constants

        private const float IconSize = 48;
        #endregion

        #region Static Fields

        private const string BackgroundImagePath = "Images/Design3/Tiles/search-workouts-background";
        /// <summary>
        /// Shared by all instances and filled on first use by InitTextures.
        /// </summary>
        private static Texture2D backgroundTexture;

        #endregion

        #region Fields / UI

        private UIRawImageView background;

        private UILabel label;
        private UIImage icon;
        #endregion

        #region Overrides

        protected override bool ShowBackground => false;

        #endregion

        public SearchWorkoutsTileContainer Data {
            get => base.Data as SearchWorkoutsTileContainer;
            set => base.Data = value;
        }

        #region UI Lifecycle
        protected override void Initialize() {
            base.Initialize();
            InitTextures();

            background = Create<UIRawImageView>(transform, "background");
            background.Texture = backgroundTexture;

            // The upper-case style comes from the label style, not from the text, which Set writes
            // again.
            label = LabelFactory.Design3.Create(transform, "label", LabelStyles.Text22ExtraBold.With(null, null, TMPro.FontStyles.UpperCase), Colors.Design3.Text.Default, I18n.Get("SearchWorkoutsTileText"));
            label.Alignment = TextAnchor.MiddleCenter;

            icon = Create<UIImage>(transform, "icon");
            icon.Sprite = Resources.Load<Sprite>("Images/Design3/Tiles/icon-search");
        }

        public void Set(SearchWorkoutsTileContainer dataContainer, UnitSystem unitSystem) {
            Data = dataContainer;

            label.Text = I18n.Get("SearchWorkoutsTileText");

            // Each click creates a new screen instance and pushes it.
            OnButtonClick = () => {
                Screens.Push(UitkScreensManager.Instance.InstantiateScreen<WorkoutSearchScreen>());
            };
        }
        #endregion

        #region UI Lifecycle

        protected override void LayoutChildren() {
            base.LayoutChildren();
            Layout();
            // The background is laid out here as well as through the base lifecycle.
            LayoutBackground();
        }

        protected override void LayoutBackground() {
            background.Position = Vector2.zero;
            background.Size = Size;
        }

        /// <summary>
        /// Places the 48-unit icon at the top and centred, with the label 24 below it and at most
        /// Width minus 48 wide, then moves both down by half the space left. For example, with
        /// Height 200 and a label 30 high, label.Bottom is 102, so d is 49 and the group spans 49
        /// to 151. Content taller than the tile gives a negative d and moves it up.
        /// </summary>
        protected void Layout() {
            icon.Size = new Vector2(IconSize, IconSize);

            icon.CenterX = Width / 2;
            icon.Top = 0;

            label.TrimSize(Width - IconSize);
            label.Top = icon.Bottom + 24;
            label.CenterX = Width / 2;

            var d = (Height - label.Bottom) / 2;
            label.Top += d;
            icon.Top += d;
        }

        /// <summary>
        /// Loads only while the static cache is empty.
        /// </summary>
        private static void InitTextures() {
            if (backgroundTexture == null) {
                backgroundTexture = Resources.Load<Texture2D>(BackgroundImagePath);
            }
        }
        #endregion
    }
}
