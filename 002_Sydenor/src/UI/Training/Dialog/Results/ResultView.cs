/*
 * Lays out one results row: position, avatar ringed in the rider color, name, time and gap to the
 * leader. Set fills the fields and flags a relayout. LayoutChildren centers every part vertically.
 * The left group is pinned to fixed insets from the left edge, while the time and gap labels are
 * right-aligned at 24 and 184 from the right edge.
 */
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog.Results
{
    public class ResultView : UIView
    {
        private const int AvatarSize = 40;
        private const int Inset = 24;
        /// <summary>
        /// Left edge of the avatar, measured from the row's left side.
        /// </summary>
        private const int AvatarInset = 100;
        /// <summary>
        /// Distance from the row's right edge to the gap label's right edge, leaving room for the
        /// time label.
        /// </summary>
        private const int DiffInset = 184;
        public const int DefaultHeight = 64;

        private UILabel positionLabel;
        private AvatarView avatar;
        private UILabel userNameLabel;
        private UILabel userTimeLabel;
        private UILabel userTimeDiffLabel;

        protected override void Initialize()
        {
            base.Initialize();

            Height = DefaultHeight;

            positionLabel = LabelFactory.Design3.Create(
                transform,
                "positionLabel",
                LabelStyles.Text28Bold,
                Sydenor.UI.Common.Consts.Colors.Design3.Text.Default
            );

            avatar = UIRect.Create<AvatarView>(transform, "avatar");
            avatar.BorderWidth = 2f;
            avatar.Size = new Vector2(AvatarSize, AvatarSize);

            userNameLabel = LabelFactory.Design3.Create(
                transform,
                "userNameLabel",
                LabelStyles.Text28Bold,
                Colors.Design3.Text.Default
            );
            // Long names are cut off in place of wrapping or spilling over the time columns.
            userNameLabel.OverflowMode = TMPro.TextOverflowModes.Truncate;
            
            userTimeLabel = LabelFactory.Design3.Create(
                transform,
                "userTimeLabel",
                LabelStyles.Text28Bold,
                Colors.Design3.Text.Default
            );
            
            userTimeDiffLabel = LabelFactory.Design3.Create(
                transform,
                "userTimeDiffLabel",
                LabelStyles.Text28,
                Colors.Design3.Text.Default
            );
        }

        public void Set(
            Color backgroundColor,
            int position,
            Color userColor,
            string avatarUrl,
            string userName,
            double userTime,
            double timeDiff
        )
        {
            BackgroundColor = backgroundColor;
            
            // Shows the absolute position followed by '.' for positive values and '+' otherwise: 3
            // gives "3.", −3 gives "3+", 0 gives "0+".
            positionLabel.Text = $"{Mathf.Abs(position)}{(position > 0 ? '.' : '+')}";
            avatar.BorderColor = userColor;
            avatar.Url = avatarUrl;
            userNameLabel.Text = userName;
            userTimeLabel.Text = TimeFormatter.Format(userTime, TimeFormat.Style13);
            // Position 1 hides the gap label, and any other position shows it again.
            if (position == 1)
            {
                userTimeDiffLabel.Active = false;
            }
            else
            {
                userTimeDiffLabel.Active = true;
                // The gap is always prefixed with "+", so callers pass it as a non-negative time
                // behind the leader.
                userTimeDiffLabel.Text = "+" + TimeFormatter.Format(timeDiff, TimeFormat.Style13);
            }
            
            // Text lengths changed, so widths from TrimSize must be measured again.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            positionLabel.TrimSize();
            positionLabel.Left = Inset;
            positionLabel.CenterY = Height / 2f;
            
            avatar.Left = AvatarInset;
            avatar.CenterY = Height / 2f;

            // The name label is trimmed with 500 passed, and truncation handles longer names.
            userNameLabel.TrimSize(500f);
            // The name starts 15 units right of the avatar, so it moves with AvatarInset.
            userNameLabel.Left = avatar.Right + 15f;
            userNameLabel.CenterY = Height / 2f;

            userTimeLabel.TrimSize();
            // Right-aligned, so times of different widths end at the same edge.
            userTimeLabel.Right = Width - Inset;
            userTimeLabel.CenterY = Height / 2f;
            
            userTimeDiffLabel.TrimSize();
            userTimeDiffLabel.Right = Width - DiffInset;
            userTimeDiffLabel.CenterY = Height / 2f;
        }
    }
}
