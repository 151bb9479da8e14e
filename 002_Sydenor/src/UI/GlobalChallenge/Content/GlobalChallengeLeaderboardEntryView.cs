/*
 * Renders one leaderboard row: position, avatar, name, country flag, an optional friend badge,
 * then gender, age group, team and distance columns. Set fills and sizes every label from the
 * entry and the widths the caller gives. LayoutChildren then places them: left items chain
 * rightward, right-hand columns chain leftward from the distance, and everything is centred
 * vertically.
 */
using Sydenor.Backend.User;
using PeldaRia.Utils.Units;
using Sydenor.Backend.GlobalChallenge.Model;
using Sydenor.Backend.Translation;
using Sydenor.Backend.Utils;
using Sydenor.UI.Common.Avatar;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Factories;
using static Sydenor.UI.Common.Formatting.ApiBaseFormatters;
using Sydenor.UI.Common.Styles;
using PeldaRia.UI;
using UnityEngine;


namespace Sydenor.UI.GlobalChallenge.Content
{
	public class GlobalChallengeLeaderboardEntryView : UIView
	{
		UIImage backgroundImage;
		AvatarView avatarView;
		UIImage countryImage;
		GlobalChallengeLeaderboardEntryFriendView friendView;
		UILabel positionLabel;
		UILabel nameLabel;
		UILabel genderLabel;
		UILabel ageLabel;
		UILabel teamLabel;
		UILabel distanceLabel;
		/// <summary>
		/// The gap between right-hand columns, kept from Set for LayoutChildren.
		/// </summary>
		float columnSpacing;

		protected override void Initialize()
		{
			base.Initialize();

			backgroundImage = UIRect.Create<UIImage>(transform, "backgroundImage");
			backgroundImage.Color = Colors.Design3.Background.Canvas;

			avatarView = UIRect.Create<AvatarView>(transform, "avatarView");
			avatarView.Size = new Vector2(48f, 48f);
			avatarView.BorderWidth = 0f;

			countryImage = UIRect.Create<UIImage>(transform, "countryImage");
			countryImage.Size = new Vector2(28f, 20f);

			friendView = UIRect.Create<GlobalChallengeLeaderboardEntryFriendView>(transform, "friendView");
			friendView.Size = new Vector2(64f, 47f);
			friendView.Hidden = true;

			positionLabel = LabelFactory.Design3.Create(transform, "positionLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Default);

			nameLabel = LabelFactory.Design3.Create(transform, "nameLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Default);
			nameLabel.EnableWordWrapping = false;
			nameLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;

			genderLabel = LabelFactory.Design3.Create(transform, "genderLabel", LabelStyles.Text24, Colors.Design3.Text.Muted);

			ageLabel = LabelFactory.Design3.Create(transform, "ageLabel", LabelStyles.Text24, Colors.Design3.Text.Muted);

			teamLabel = LabelFactory.Design3.Create(transform, "teamLabel", LabelStyles.Text24, Colors.Design3.Text.Muted);
			teamLabel.EnableWordWrapping = false;
			teamLabel.OverflowMode = TMPro.TextOverflowModes.Ellipsis;

			distanceLabel = LabelFactory.Design3.Create(transform, "distanceLabel", LabelStyles.Text24Bold, Colors.Design3.Text.Accent);
		}

		public void Set(float columnWidth,
			float teamColumnWidth,
			float nameLabelMaxWidth,
			float columnSpacing,
			GlobalChallengeLeaderboardEntryData entryData,
			bool isUser,
			UnitSystem unitSystem)
		{
			this.columnSpacing = columnSpacing;
			avatarView.Url = entryData.AvatarUrl;
			positionLabel.Text = $"{entryData.Position}.";
			nameLabel.Text = entryData.UserName;
			// Any gender other than Male shows the female label.
			genderLabel.Text = I18n.Get(entryData.Gender == UserGender.Male ? "GenderMale" : "GenderFemale");
			ageLabel.Text = entryData.AgeGroup;
			teamLabel.Text = entryData.Team;
			distanceLabel.Text = Units.FormatDistance(entryData.Distance, unitSystem);
			countryImage.Sprite = new CountryCode(entryData.CountryCode, true).CreateSprite();

			// The user's own row gets the subtle background. Otherwise a friend's row gets the
			// yellow background and the badge, and the name loses room for the badge plus its 16
			// gap: a 300 limit becomes 220.
			if(isUser){
				backgroundImage.Color = Colors.Design3.Background.Subtle;
			} else if(entryData.IsFriend){
				backgroundImage.Color = Colors.Design3.NonContextual.JonquilYellow.Subtle;
				friendView.Active = true;
				nameLabelMaxWidth -= (friendView.Width + 16f);
			}

			// The position is capped at half a column. The name is first sized to its natural
			// width and capped only when it is wider than the limit, where the ellipsis overflow
			// mode cuts the text.
			positionLabel.TrimSize(columnWidth / 2f);
			nameLabel.TrimSize();
			if(nameLabel.Width > nameLabelMaxWidth){
				nameLabel.TrimSize(nameLabelMaxWidth);
			}

			genderLabel.TrimSize(columnWidth);
			ageLabel.TrimSize(columnWidth);
			teamLabel.TrimSize(teamColumnWidth);
			distanceLabel.TrimSize(columnWidth);

			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			backgroundImage.Size = Size;

			positionLabel.CenterY = Height / 2f;
			avatarView.CenterY = Height / 2f;
			nameLabel.CenterY = Height / 2f;
			genderLabel.CenterY = Height / 2f;
			ageLabel.CenterY = Height / 2f;
			teamLabel.CenterY = Height / 2f;
			distanceLabel.CenterY = Height / 2f;
			countryImage.CenterY = Height / 2f;
			friendView.CenterY = Height / 2f;

			// Right-hand columns chain leftward from a 24 margin: distance, then team, age and
			// gender, each columnSpacing apart. Left items chain rightward from 24, 16 apart, so
			// the name's trimmed width decides where the flag and badge land.
			distanceLabel.Right = Width - 24f;
			teamLabel.Right = distanceLabel.Left - columnSpacing;
			ageLabel.Right = teamLabel.Left - columnSpacing;
			genderLabel.Right = ageLabel.Left - columnSpacing;
			positionLabel.Left = 24f;
			avatarView.Left = positionLabel.Right + 16f;
			nameLabel.Left = avatarView.Right + 16f;
			countryImage.Left = nameLabel.Right + 16f;
			friendView.Left = countryImage.Right + 16f;
		}
	}
}
