/*
 * Fixed-height card for one start list rider: an avatar with a jersey-colored border, name, team,
 * an empty subtitle, a country flag and a rotated, faded checkered image clipped inside a dark bar
 * that covers half the height. Initialize creates and styles the child views once, and
 * LayoutChildren places them at absolute offsets that depend on the current width. SetUserData
 * then fills them from an EventRider.
 */
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using Sydenor.Backend.Event.Model;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common;
using UnityEngine;

namespace Sydenor.UI.Event.StartList
{
    public class StartListUserDetailView : UIView
    {
        private const string CheckerLogoPath = "Images/checker_bw";

        /// <summary>
        /// LayoutChildren applies this height on every pass, so the card is 116 tall whatever size
        /// a caller sets.
        /// </summary>
        public const int FixedHeight = 116;

        private UIView barView;
        private AvatarView avatarView;
        private UIImage checkerDecorImage;
        private CountryFlagImage flagImage;
        private UILabel userNameLabel;
        private UILabel teamNameLabel;
        private UILabel subTitleLabel;

        protected override void Initialize()
        {
            base.Initialize();

            barView = Create<UIView>(transform, "barView");
            barView.BackgroundColor = Colors.DarkGray;
            // MaskChildren clips the oversized rotated checker image to the bar's bounds.
            barView.MaskChildren = true;

            avatarView = Create<AvatarView>(transform);
            avatarView.Size = new Vector2(100, 100);

            checkerDecorImage = Create<UIImage>(barView.transform, "checkerDecorImage");
            checkerDecorImage.Sprite = Resources.Load<Sprite>(CheckerLogoPath);
            checkerDecorImage.Size = new Vector2(146, 127);
            // The image is rotated 57 degrees about z, and its 0.4 alpha keeps it faint over the
            // dark bar.
            checkerDecorImage.transform.Rotate(new Vector3(0, 0, 57));
            checkerDecorImage.ImageComponent.color = new Color(1, 1, 1, 0.4f);

            flagImage = Create<CountryFlagImage>(transform, "flagImage");
            flagImage.Size = new Vector2(33, 22);

            userNameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            userNameLabel.name = "userNameLabel";
            userNameLabel.Color = Colors.White;
            userNameLabel.Alignment = TextAnchor.UpperLeft;
            userNameLabel.FontStyle = TMPro.FontStyles.Bold;
            userNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            userNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;

            teamNameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            teamNameLabel.name = "teamNameLabel";
            teamNameLabel.Color = Colors.White;
            teamNameLabel.Alignment = TextAnchor.UpperLeft;
            teamNameLabel.FontStyle = TMPro.FontStyles.Bold;
            teamNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            teamNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;

            subTitleLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            subTitleLabel.name = "subTitleLabel";
            subTitleLabel.Color = Colors.Gray;
            subTitleLabel.Alignment = TextAnchor.UpperLeft;
            subTitleLabel.FontStyle = TMPro.FontStyles.Italic;
        }

        protected override void LayoutChildren()
        {
            // Height is set before halfSize is computed, so halfSize.y is always 58.
            Height = FixedHeight;

            var halfSize = new Vector2(Width * 0.5f, Height * 0.5f);

            base.LayoutChildren();

            // The bar spans the full width and half the height, with its Top at 58.
            barView.Width = Width;
            barView.Height = halfSize.y;
            barView.Top = halfSize.y;

            // The checker and the flag are placed from the right edge: at a width of 400 the
            // checker's x is 269 and the flag's is 322, and the flag's y of 58 - 11 = 47 uses half
            // its 22 height.
            checkerDecorImage.Position = new Vector2(Width - 131, halfSize.y);

            avatarView.Right = 300;
            avatarView.Bottom = 100;
            avatarView.Left = 10;
            avatarView.Top = 10;

            flagImage.Position = new Vector2(Width - 78, halfSize.y - flagImage.Size.y * 0.5f);

            // The text column starts at x 120, to the right of the 100-wide avatar that starts at
            // 10; the rows sit at y 34, 61 and 86, each 240 by 19.
            var textStartPos = 120;
            userNameLabel.Size = new Vector2(240, 19);
            teamNameLabel.Size = userNameLabel.Size;
            subTitleLabel.Size = userNameLabel.Size;

            userNameLabel.Position = new Vector2(textStartPos, 34);
            teamNameLabel.Position = new Vector2(textStartPos, 61);
            subTitleLabel.Position = new Vector2(textStartPos, 86);
        }

        public void SetUserData(EventRider data)
        {
            userNameLabel.Text = data.UserName;
            // The team name is trimmed, and a null team stays null through the ?. operator.
            teamNameLabel.Text = data.TeamName?.Trim();
            // This method always sets the subtitle to empty.
            subTitleLabel.Text = string.Empty;

            flagImage.CountryCode = data.CountryCode;

            // A null or empty jersey color gives the placeholder border; otherwise the hex string
            // is parsed by ColorUtils.FromHex.
            avatarView.BorderColor = !string.IsNullOrEmpty(data.JerseyColor)
                ? ColorUtils.FromHex(data.JerseyColor)
                : AvatarView.PlaceholderBorderColor;
            avatarView.Url = data.AvatarUrl;
        }
    }
}
