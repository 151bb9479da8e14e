/*
 * Promotional tile for the FTP test. It shows a fixed localized title, a muted subtitle and a
 * chevron link label over a background image, and it opens whatever address the container
 * supplies. The link, subtitle and title are stacked upward from a fixed offset above the tile's
 * bottom edge.
 */
using Sydenor.Backend.Workout.Content.Container;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using Sydenor.Backend.Translation;

namespace Sydenor.UI.Workout.Tiles
{
    public class FtpTestPromoTileView : AdvancedTileView, ISettableTile<FtpTileContainer>
    {
        private const string BackgroundImagePath = "Images/Design3/MainScreen/Workout/bg-ftp-promo";

        private UIImageLabel linkLabel;

        /// <summary>
        /// Shared across instances and loaded on the first Initialize. Set then assigns it to the
        /// base background image.
        /// </summary>
        private static Texture2D backgroundTexture;

        /// <summary>
        /// Only Set assigns the data, and Set also takes the detail address from it.
        /// </summary>
        public FtpTileContainer Data { get => base.Data as FtpTileContainer; private set => base.Data = value; }

        protected override void Initialize()
        {
            base.Initialize();

            InitTexture();

            linkLabel = LabelFactory.Design3.CreateImageLabel(transform,
                "linkLabel",
                LabelStyles.Buttons.Medium,
                Colors.Design3.Link.Rest,
                I18n.Get("WorkoutFtpTestPromoTileLink"),
                "Images/Design3/Tiles/icon-chevron-right");
            linkLabel.Space = 16;
            linkLabel.TrimSize();
            // Fixes both the link and its label at 32 units high after trimming. This gives the
            // upward stacking in LayoutSubtitleLabel a known height.
            linkLabel.Label.Height = linkLabel.Height = 32;
            linkLabel.Label.Alignment = TextAnchor.MiddleLeft;
            linkLabel.Image.Color = Colors.Design3.Link.Rest;

            SetTitle(I18n.Get("WorkoutFtpTestPromoTileTitle"));
            SetSubtitle(I18n.Get("WorkoutFtpTestPromoTileSubtitle"));
            subtitleLabel.Color = Colors.Design3.Text.Muted;
        }

        public void Set(FtpTileContainer dataContainer, UnitSystem unitSystem)
        {
            backgroundImage.Texture = backgroundTexture;
            Data = dataContainer;
            SetDetailPageAddress(Data.Data.TargetAddress);
        }

        protected override void LayoutSubtitleLabel()
        {
            base.LayoutSubtitleLabel();

            // Works bottom-up. For Height 400, the link's bottom is 312 and, at 32 high, its top
            // is 280. The subtitle's bottom is then 256, and the title ends 24 above the
            // subtitle's top. The text starts at the link's left edge and the chevron is flush
            // with its right edge.
            linkLabel.Left = subtitleLabel.Left;
            linkLabel.Bottom = Height - 88;
            linkLabel.Label.Left = 0;
            linkLabel.Image.Right = linkLabel.Width;

            subtitleLabel.Bottom = linkLabel.Top - 24;
            titleLabel.Bottom = subtitleLabel.Top - 24;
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
