/*
 * Shows a trial challenge's reward as a tile: a background sprite covering the tile, with a title
 * and description stacked at the bottom left. Initialize creates the views, Set copies the two
 * texts and flags a layout, and LayoutChildren sizes and positions them.
 */
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using Sydenor.Backend.TrialChallenge.Content.Container;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using Sydenor.UI.Common.Tiles;
using Sydenor.Backend.Challenge.Models;
using UnityEngine;

namespace Sydenor.UI.Challenge.Tiles
{
    public class TrialChallengeRewardTileView : BaseTileView, ISettableTile<TrialChallengeRewardTileContainer>
    {
        public new TrialChallengeRewardTileContainer Data
        {
            get => base.Data as TrialChallengeRewardTileContainer;

            set => base.Data = value;
        }

        private UIImage image;
        private UILabel titleLabel;
        private UILabel descriptionLabel;

        public const string TrialChallengeRewardBackgroundPath = "Images/Design3/TrialChallenge/reward-background";

        protected override void Initialize()
        {
            base.Initialize();
            image = UIRect.Create<UIImage>(transform);
            image.name = "image";
            image.Sprite = Resources.Load<Sprite>(TrialChallengeRewardBackgroundPath);

            titleLabel = LabelFactory.Design3.Create(transform, "titleLabel", LabelStyles.Display60,
                Colors.Design3.Text.Default, string.Empty);
            descriptionLabel = LabelFactory.Design3.Create(transform, "descriptionLabel", LabelStyles.Text20Bold, Colors.Design3.Text.Muted, string.Empty);
        }

        /// <summary>
        /// Both data and its Data are dereferenced, so neither may be null.
        /// </summary>
        public void Set(TrialChallengeRewardTileContainer data, UnitSystem unitSystem)
        {
            Data = data;
            titleLabel.Text = data.Data.Title;
            descriptionLabel.Text = data.Data.Description;
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// The description is placed first because the title is positioned from its top. Example: a
        /// height of 400 puts the description's bottom at 352 and the title's bottom 24 above the
        /// description's top, both capped at 540 wide with a 48 left margin.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            image.Size = Size;
            var maxContentWidth = 540;

            descriptionLabel.TrimSize(maxContentWidth);
            descriptionLabel.Left = 48;
            descriptionLabel.Bottom = Height - 48;

            titleLabel.TrimSize(maxContentWidth);
            titleLabel.Left = 48;
            titleLabel.Bottom = descriptionLabel.Top - 24;
        }
    }
}
