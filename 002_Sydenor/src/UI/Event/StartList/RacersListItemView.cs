using PeldaRia.UI.ListView;
using Sydenor.Backend.Event.Model;
using PeldaRia.UI;
using Sydenor.Backend.Translation;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using Sydenor.UI.Common.Avatar;
using System;
using UnityEngine;
using Sydenor.UI.Common.Labels;
using Sydenor.Backend.Utils;

namespace Sydenor.UI.Event.StartList
{
    /// <summary>
    /// One start list row: avatar with optional leader badge, name, optional team name, FTP, age,
    /// country flag and gender icon.
    /// </summary>
    public class RacersListItemView : UIListViewItem
    {
        public EventRider? Data { get; private set; }

        private const string MaleIconPath = "Images/Icons/gender-male";
        private const string FemaleIconPath = "Images/Icons/gender-female";
        private const string GroupRideLeaderIconPath = "Images/Icons/icon-leader-star";

        public const int ViewHeight = 80;
        private const float NameLabelMaxWidth = 230;

        private UIView? groupRideLeaderBackgroundView;
        private UIView? groupRideLeaderIconBackground;
        private UIImage? groupRideLeaderIcon;

        private AvatarView avatarView = null!;
        private UILabel nameLabel = null!;
        private UILabel teamNameLabel = null!;
        private UILabel ftpLabel = null!;
        private UILabel ageLabel = null!;
        private CountryFlagImage flagImage = null!;
        private UIImage genderImage = null!;

        /// <summary>
        /// The highlight colour depends on sibling parity, the same way RacersDataSource alternates
        /// rows, so selected rows keep their stripe contrast.
        /// </summary>
        public bool Selected
        {
            get => selected;
            set
            {
                selected = value;

                if (selected)
                {
                    BackgroundColor = transform.GetSiblingIndex() % 2 == 1 ? Colors.Blue : Colors.Blue25;
                }
                else
                {
                    BackgroundColor = transform.GetSiblingIndex() % 2 == 1 ? Colors.Clear : Colors.Black25;
                }
            }
        }

        private bool selected;

        /// <summary>
        /// Called on every bind and every recycle, so each field is written on both branches;
        /// nothing may be left over from the row's previous rider.
        /// </summary>
        public void SetData(EventRider data, string? groupRideLeaderFirebaseUid, bool isExternal)
        {
            Data = data;

            var groupRideLeader = data.FirebaseUid == groupRideLeaderFirebaseUid;
            // Initialize has created these views before any data is bound.
            groupRideLeaderBackgroundView!.Active = groupRideLeader;
            groupRideLeaderIconBackground!.Active = groupRideLeader;

            this.avatarView.Url = data.AvatarUrl;

            // An empty or missing jersey colour falls back to the placeholder border.
            avatarView.BorderColor = !string.IsNullOrEmpty(data.JerseyColor)
                ? ColorUtils.FromHex(data.JerseyColor!)
                : AvatarView.PlaceholderBorderColor;

            // External events show the real first and last name; others show the user name.
            nameLabel.Text = isExternal ? data.FirstName + " " + data.LastName : data.UserName;

            // The name label is sized to its text so the gender icon can follow it, capped at
            // NameLabelMaxWidth; longer names wrap and truncate.
            var textTrimmedSize = nameLabel.GetTrimmedSize();
            nameLabel.Width = textTrimmedSize.x;
            if (nameLabel.Width > NameLabelMaxWidth)
            {
                nameLabel.Width = NameLabelMaxWidth;
            }

            ftpLabel.Text = $"{I18n.Other.Get("startListFtp")} {data.Ftp}";
            ftpLabel.TrimSize();

            // An age of zero or less is treated as unknown and leaves the label blank.
            ageLabel.Text = data.Age > 0 ? $"{I18n.Other.Get("startListAge")} {data.Age}" : string.Empty;
            ageLabel.TrimSize();

            if (isExternal && data.TeamName != null)
            {
                teamNameLabel.Text = data.TeamName.Trim();
            }
            else
            {
                teamNameLabel.Text = string.Empty;
            }

            textTrimmedSize = teamNameLabel.GetTrimmedSize();
            teamNameLabel.Width = textTrimmedSize.x;

            // Hidden for non-external events; LayoutChildren then drops the name's bottom offset
            // so the name centres.
            teamNameLabel.Active = isExternal;
            flagImage.CountryCode = data.CountryCode;
            flagImage.SetNativeSize();
            // Width changes above affect sibling positions, so layout must run again.
            NeedsLayoutChildren = true;

            // Only a Gender of 0 picks the male icon; any other value shows the female icon.
            genderImage.Sprite = Resources.Load<Sprite>(data.Gender == 0 ? MaleIconPath : FemaleIconPath);
        }

        protected override void Initialize()
        {
            base.Initialize();

            groupRideLeaderBackgroundView = global::PeldaRia.UI.UIRect.Create<UIView>(this.transform);
            groupRideLeaderBackgroundView.Size = new Vector2(36, 36);
            groupRideLeaderBackgroundView.SetCornerRadius(18);
            groupRideLeaderBackgroundView.BackgroundColor = Colors.Black;

            avatarView = global::PeldaRia.UI.UIRect.Create<AvatarView>(this.transform);
            avatarView.BorderWidth = 2;
            avatarView.Size = new Vector2(32, 32);

            // Parented to the avatar so the star badge moves with it.
            groupRideLeaderIconBackground = global::PeldaRia.UI.UIRect.Create<UIView>(avatarView.transform);
            groupRideLeaderIconBackground.Size = new Vector2(16, 16);
            groupRideLeaderIconBackground.SetCornerRadius(8);
            groupRideLeaderIconBackground.BackgroundColor = Colors.Black;

            groupRideLeaderIcon = global::PeldaRia.UI.UIRect.Create<UIImage>(groupRideLeaderIconBackground.transform);
            groupRideLeaderIcon.Sprite = Resources.Load<Sprite>(GroupRideLeaderIconPath);
            groupRideLeaderIcon.Size = new Vector2(12, 12);

            var color = Colors.White;

            nameLabel = LabelFactory.Create(this.transform, 16, FontTypeFace.Proportional);
            nameLabel.name = "nameLabel";
            nameLabel.Alignment = TextAnchor.MiddleLeft;
            nameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            nameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            nameLabel.Color = color;
            nameLabel.Size = new Vector2(125, 22);

            teamNameLabel = LabelFactory.Create(this.transform, 12, FontTypeFace.Proportional);
            teamNameLabel.Size = new Vector2(0, 15);
            teamNameLabel.name = "teamNameLabel";

            ftpLabel = LabelFactory.Create(this.transform, 14, Fonts.WorkSansBold);
            ftpLabel.name = "ftpLabel";
            ftpLabel.Alignment = TextAnchor.MiddleLeft;
            ftpLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            ftpLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            ftpLabel.Color = color;

            ageLabel = LabelFactory.Create(this.transform, 14, Fonts.WorkSansBold);
            ageLabel.name = "ageLabel";
            ageLabel.Alignment = TextAnchor.MiddleLeft;
            ageLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            ageLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            ageLabel.Color = color;

            flagImage = global::PeldaRia.UI.UIRect.Create<CountryFlagImage>(this.transform, nameof(flagImage));
            flagImage.Size = new Vector2(33, 22);

            genderImage = global::PeldaRia.UI.UIRect.Create<UIImage>(this.transform, nameof(genderImage));
            genderImage.Size = new Vector2(15, 15);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            groupRideLeaderBackgroundView!.Layout(0f, 0.5f, 0f, 0.5f, 8f);
            avatarView.Layout(0, 0.5f, 0, 0.5f, 10);
            // Pins the badge to the avatar's top right corner, inset by 5.
            groupRideLeaderIconBackground!.Layout(1f, 0f, 0.5f, 0.5f, 0f, 5f, 5f);
            groupRideLeaderIcon!.Layout(0.5f, 0.5f, 0.5f, 0.5f);
            // With a team name, the name is pushed 17 pixels upward so the team line fits below
            // it.
            nameLabel.Layout(0, 0.5f, 0, 0.5f, avatarView.Left + avatarView.Width + 10, 0, 0, teamNameLabel.Active ? 17 : 0);
            teamNameLabel.Layout(0, 0.5f, 0, 0.5f, nameLabel.Left, 17);
            // FTP and age form a column at a fixed 250 pixels past the text start, with FTP above
            // and age below.
            ftpLabel.Layout(0, 0.5f, 0, 0.5f, 10 + teamNameLabel.Left + 250, 21);
            ageLabel.Layout(0, 0.5f, 0, 0.5f, 10 + teamNameLabel.Left + 250, 0, 0, 21);
            flagImage.Layout(1f, 0.5f, 1f, 0.5f, 0, 0f, 15);

            // Placed after the name label's layout, because it reads the name's final right edge.
            genderImage.CenterY = nameLabel.CenterY;
            genderImage.Left =  nameLabel.Right + 5;
        }
    }
}
