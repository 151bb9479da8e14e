/*
 * Builds the header of the achievements overview screen: a title, a progress bar of achievement
 * points, and two stat columns on the right. The columns show completed challenges and completed
 * outdoor achievements, separated by a thin divider. Initialize creates the images and labels
 * once, and Populate fills the numbers from the container's achievement list and challenge count.
 * LayoutChildren places the columns from the right edge leftwards, each stacked as icon, title and
 * value.
 */
using System;
using System.Linq;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.ContentProvider.Container;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements.Model;
using Sydenor.UI.Common;
using Sydenor.UI.Common.Consts;
using Sydenor.UI.Common.Content.ContainerViews.DetailPage;
using PeldaRia.UI;
using PeldaRia.Utils;
using UnityEngine;
using static Sydenor.UI.Common.Consts.Colors;

namespace Sydenor.UI.UserProfile.Career.Achievement.Content
{
    public class AchievementsScreenHeaderView : ProgressDetailHeaderView<DetailPageContainer<AchievementsViewModel>>
    {
        /// <summary>
        /// The main box is capped at 60% of the horizontal space to leave room for the stat
        /// columns; with HorizontalSpace 1500 it is at most 900.
        /// </summary>
        protected override float MainBoxWidth => Mathf.Min(base.MainBoxWidth, HorizontalSpace * 0.6f);

        private const string ChallengesBadgeImagePath = "Images/Design3/Achievements/challenges";
        private const string OutdoorBadgeImagePath = "Images/Design3/Achievements/outdoor";

        private static readonly Vector2 BadgeSize = new Vector2(64f, 64f);

        private UIImage challengesImage;
        private UILabel challengesTitleLabel;
        private UILabel challengesValueLabel;

        private UIImage outdoorImage;
        private UILabel outdoorTitleLabel;
        private UILabel outdoorValueLabel;

        private UIImage delimiter;
        
        protected override void Initialize()
        {
            base.Initialize();

            ProgressView.Icon.Sprite = Resources.Load<Sprite>("Images/Design3/Achievements/icon-trophy");

            challengesImage = UIRect.Create<UIImage>(transform);
            challengesImage.Sprite = Resources.Load<Sprite>(ChallengesBadgeImagePath);
            challengesImage.Size = BadgeSize;

            challengesTitleLabel = Sydenor.UI.Common.Factories.LabelFactory.Design3.Create(transform, "challengesTitleLabel", Common.Styles.LabelStyles.Text16Bold, Design3.Text.Muted, I18n.Get("AchievementsHeaderCompletedChallengesTitle").ToUpper());
            challengesValueLabel = Sydenor.UI.Common.Factories.LabelFactory.Design3.Create(transform, "challengesValueLabel", Common.Styles.LabelStyles.Text20Bold,Design3.Text.Default);

            outdoorImage = UIRect.Create<UIImage>(transform);
            outdoorImage.Sprite = Resources.Load<Sprite>(OutdoorBadgeImagePath);
            outdoorImage.Size = BadgeSize;
            outdoorTitleLabel = Sydenor.UI.Common.Factories.LabelFactory.Design3.Create(transform, "outdoorTitleLabel", Common.Styles.LabelStyles.Text16Bold, Design3.Text.Muted, I18n.Get("AchievementsHeaderCompletedOutdoorTitle").ToUpper());
            outdoorValueLabel = Sydenor.UI.Common.Factories.LabelFactory.Design3.Create(transform, "outdoorValueLabel", Common.Styles.LabelStyles.Text20Bold, Design3.Text.Default);

            delimiter = UIRect.Create<UIImage>(transform);
            delimiter.Size = new Vector2(2, 96);
            delimiter.Color = Colors.Workouts.White16;
        }

        protected override void Populate()
        {
            var achievements = ContentContainer.Data.Data;

            // A null or empty list leaves the header unpopulated, including the title.
            if (achievements.IsNullOrEmpty())
                return;

            SetTitle(I18n.Get("AchievementsHeaderTitle"));

            // The total sums the points of every achievement, NotificationOnly ones included,
            // while the completed figure leaves NotificationOnly ones out. Example: completed 10,
            // completed NotificationOnly 20, and uncompleted 30 give a total of 60 and a completed
            // value of 10.
            var totalPoints = achievements.Sum(a => a.AchievementPoints);
            var completedActivePoints = achievements.Where(a => !a.NotificationOnly && a.IsCompleted()).Sum(a => a.AchievementPoints);
            ProgressView.SetProgress(totalPoints, completedActivePoints);

            // Outdoor counts do not filter NotificationOnly. The label reads completed over total,
            // for example "3 / 8".
            var outdoorAchievementsCount = achievements.Count(a => a.IsOutdoor);
            var completedOutdoorAchievementsCount =
                achievements.Count(a => a.IsOutdoor && a.IsCompleted());
            
            outdoorValueLabel.Text = $"{completedOutdoorAchievementsCount} / {outdoorAchievementsCount}";
            challengesValueLabel.Text = $"{ContentContainer.Data.CompletedChallenges}";

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var sideX = Width - LeftMargin;

            // Labels are trimmed to their text first because every position below depends on their
            // current sizes.
            challengesTitleLabel.TrimSize();
            challengesValueLabel.TrimSize();
            outdoorTitleLabel.TrimSize();
            outdoorValueLabel.TrimSize();

            // sideX walks leftwards. The challenges column is right-aligned at Width - LeftMargin;
            // then come a 48 gap, the 2-wide delimiter, another 48 gap and the outdoor column.
            // Both titles sit at a fixed top of 148, with the icon 8 above and the value 8 below.
            challengesTitleLabel.Right = sideX;
            challengesTitleLabel.Top = 148;

            challengesImage.CenterX = challengesTitleLabel.CenterX;
            challengesImage.Bottom = challengesTitleLabel.Top - 8;

            challengesValueLabel.CenterX = challengesTitleLabel.CenterX;
            challengesValueLabel.Top = challengesTitleLabel.Bottom + 8;

            sideX = challengesTitleLabel.Left - 48;
            
            delimiter.Right = sideX;
            // The 96-tall delimiter starts 17 below the icon's top, so its vertical position
            // follows the icon rather than the title.
            delimiter.Top = challengesImage.Top + 17;

            sideX = delimiter.Left - 48;

            outdoorTitleLabel.Right = sideX;
            outdoorTitleLabel.Top = 148;

            outdoorImage.CenterX = outdoorTitleLabel.CenterX;
            outdoorImage.Bottom = outdoorTitleLabel.Top - 8;

            outdoorValueLabel.CenterX = outdoorTitleLabel.CenterX;
            outdoorValueLabel.Top = outdoorTitleLabel.Bottom + 8;
        }
    }
}
