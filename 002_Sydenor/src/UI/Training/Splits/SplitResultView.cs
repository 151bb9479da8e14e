/*
 * Draws one leaderboard row: rank, avatar, rider name and time, on a background that marks the
 * main rider or the leader. Set fills the row, AdjustSizes fits the name into the width the time
 * text leaves, and LayoutChildren then places the children left to right with the time on the far
 * side.
 */
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    public class SplitResultView : UIView
    {   
        private const int Spacing = 5;
        private const int DefaultWidth = 311;
        private const int DeafultHeight = 29;
        private const float DefaultCornerRadius = 12f; 
        private const string LeaderBackgroundPath = "Images/Backgrounds/bgSplitLeader";

        private UILabel rankLabel;
        private UILabel riderNameLabel;
        private UILabel riderTimeLabel;
        private AvatarView avatar;

        protected override void Initialize() 
        {
            base.Initialize();

            Size = new Vector2(DefaultWidth, DeafultHeight);

            rankLabel = LabelFactory.Create(transform, 16, FontTypeFace.Monospaced);
            rankLabel.name = nameof(rankLabel);
            rankLabel.Color = Colors.White;
            rankLabel.EnableWordWrapping = false;
            rankLabel.OverflowMode = TMPro.TextOverflowModes.Overflow;
            rankLabel.Size = new Vector2(41, DeafultHeight);

            avatar = UIRect.Create<AvatarView>(transform, "avatar");
            avatar.BorderWidth = 2f;
            avatar.Size = new Vector2(22f, 22f);
            
            riderNameLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            riderNameLabel.name = nameof(riderNameLabel);
            riderNameLabel.Color = Colors.White;
            riderNameLabel.Alignment = TextAnchor.MiddleLeft;
            riderNameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            riderNameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            riderTimeLabel = LabelFactory.Create(transform, null, 16, FontTypeFace.Monospaced);
            riderTimeLabel.name = nameof(riderTimeLabel);
            riderTimeLabel.Color = Colors.White;
            riderTimeLabel.Alignment = TextAnchor.MiddleRight;
        }

        public void Set(int rank, Color riderColor, string riderAvatarUrl, string riderName, double riderTime, double leaderTime, bool mainRider = false, bool leader = false)
        {
            // Main rider takes priority over leader, so a row that is both gets blue and rounded
            // corners instead of the leader sprite.
            BackgroundColor = mainRider ? Colors.Blue : leader ? Colors.White : Colors.Black;
            if (leader && !mainRider)
                BackgroundSprite = Resources.Load<Sprite>(LeaderBackgroundPath);
            else 
                SetCornerRadius(DefaultCornerRadius);
            
            // A negative rank shows as a count with a plus, so -3 shows "3+"; the compound
            // assignment makes rank 3, keeping the label visible, and only a rank of 0 hides it.
            rankLabel.Text = rank >= 0 ? $"{rank}." : $"{rank *= -1}+";
            rankLabel.Active = rank != 0;
            riderNameLabel.Text = riderName;
            // The leader row shows its absolute time; every other row shows its gap, so 65.4
            // against a leader's 60.0 formats 5.4 seconds with Style12.
            riderTimeLabel.Text = leader ?
                TimeFormatter.Format(riderTime, TimeFormat.Style1) :
                TimeFormatter.Format(riderTime - leaderTime, TimeFormat.Style12);
            avatar.Url = riderAvatarUrl;
            avatar.BorderColor = mainRider ? Colors.Blue : riderColor;
            avatar.BackgroundColor = mainRider ? Colors.Blue : riderColor;

            AdjustSizes();
        }

        private void AdjustSizes()
        {
            // The time label shrinks to its text plus 2, and the name gets the rest: width 311,
            // three spacings of 5, rank 41, avatar 22 and a 60-wide time leave 311 - 15 - 41 - 22
            // - 60 = 173.
            riderTimeLabel.TrimSize();
            riderTimeLabel.Size += new Vector2(2, 2);
            riderNameLabel.Width = Width - 3 * Spacing - rankLabel.Width - avatar.Width - riderTimeLabel.Width;
            riderNameLabel.TrimHeight();

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // With default sizes the rank starts at 5, the avatar at 46 and the name at 73,
            // leaving one spacing gap after the 22-wide avatar.
            rankLabel.Layout(0, 0.5f, 0, 0.5f, Spacing);
            avatar.Layout(0, 0.5f, 0, 0.5f, Spacing + rankLabel.Width);
            riderNameLabel.Layout(0, 0.5f, 0, 0.5f, Spacing + rankLabel.Width + avatar.Width + Spacing);
            riderTimeLabel.Layout(1, 0.5f, 1, 0.5f, 0, 0, Spacing);
        }
    }
}
